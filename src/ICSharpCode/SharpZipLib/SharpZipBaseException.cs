using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
	/// <summary>
	/// SharpZipBaseException is the base exception class for SharpZipLib.
	/// All exceptions thrown by SharpZipLib inherit from this class.
	/// </summary>
	[Serializable]
	public class SharpZipBaseException : ApplicationException
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class.
		/// </summary>
		public SharpZipBaseException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException with its message string.
		/// </summary>
		///<param name="message">A message for this exception.</param>
		public SharpZipBaseException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initialise a new instance of SharpZipBaseException
		/// </summary>
		///<param name="message">A message describing the exception.</param>
		///<param name="innerException">The exception that is the cause of the current exception.</param>
		///<remarks> if the <paramref name="innerException"/> is non-null then
		/// the current exception is raised in the catch block of the <paramref name="innerException"/>.
		///</remarks>
		public SharpZipBaseException(string message, Exception innerException) : base(message, innerException)
		{
		}
		#endregion

		#region ISerializable Members
		/// <summary>
		/// Initialise a new instance of SharpZipBaseException
		/// </summary>
		///<param name="info">
		/// The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.
		/// </param>
		///<param name="context">
		/// The <see cref="StreamingContext"/> that contains contextual information about the source or destination.
		/// </param>
		protected SharpZipBaseException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
		#endregion
	}
}
