/*
 * Defines the error codes that profile requests report and the EventArgs subclass that carries one
 * of them to OnRequestFailed subscribers.
 */
using System;

namespace Com.Evletro.Common.Efa.Http.Profile
{
	public class ProfileUtils
	{
		public ProfileUtils()
		{
		}

		public enum ProfileError
		{
			Unknown = 0,
			NoNetwork,
			Parser,
			Server_Not_Available,
			Token_Invalid_Grant,
			Token_Information_Not_Complete
		}

		public class ProfileRequestsArgs : EventArgs
		{
			public ProfileError Error { get; }

			public ProfileRequestsArgs(ProfileError error)
			{
				Error = error;
			}
		}
	}
}
