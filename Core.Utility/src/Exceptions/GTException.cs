/*
 * Error types for the app. GTException and its HTTP, network and unexpected subclasses list only
 * IException as a base and come from static factories typed as IException. The remaining types
 * derive from System.Exception, most of them also as IException, and carry a message.
 */
namespace Core.Utility.Exceptions
{
	using System;

    public class GTException : IException
	{
		public static IException NetWorkError()
		{
			return new NetworkException();
		}

		public static IException HTTPError()
		{
			return new HTTPException();
		}

		public static IException Unexpected()
		{
			return new UnexpectedExcetion();
		}
    }

    public class HTTPException : GTException
    {
    }

    public class NetworkException : GTException
    { 
    }

    public class UnexpectedExcetion : GTException
    { 
    }

    public class InvalidTokenException : Exception, IException
    {
        public InvalidTokenException() : base("Invalid access token")
        {
   
        }
    }

    public class BadRequestException : Exception, IException
    {
        public BadRequestException(string message) : base(message)
        {

        }
    }

    public class PermissionMissingException : Exception, IException
    {
        public PermissionMissingException(string message) : base(message)
        {

        }
		/// <summary>
		/// This is set apart from the constructor and keeps its default value until it is assigned.
		/// </summary>
		public Plugin.Permissions.Abstractions.Permission Permission { get; set; }
    }

    /// <summary>
    /// This type does not implement IException, so handlers that match on IException won't catch
    /// it.
    /// </summary>
    public class BluetoothNotAvailableException : Exception
    {
        public BluetoothNotAvailableException(string message) : base(message)
        {

        }
    }
    public class ServicesNotRegisteredException : Exception, IException
    {
        public ServicesNotRegisteredException(string message) : base(message)
        {

        }
    }
}
