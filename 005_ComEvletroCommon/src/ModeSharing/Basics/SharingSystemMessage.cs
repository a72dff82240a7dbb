
/*
 * A system message with a type, module, code and text; the types are numbered Warning 0, Error 1,
 * Message 2.
 */
namespace Com.Evletro.Common.ModeSharing.Basics
{
	public class SharingSystemMessage
	{

		public enum MessageType
		{

			Warning = 0,
			Error = 1,
			Message = 2

		}

		public MessageType Type { get; set; }

		public string Module { get; set; }

		public string Code { get; set; }

		public string Message { get; set; }

	}

}
