namespace SWCenter_v3
{
    public enum UpdateType
    {
        Online
    }
}
