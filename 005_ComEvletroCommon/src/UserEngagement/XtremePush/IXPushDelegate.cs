using System.Collections.Generic;

namespace Com.Evletro.Common.UserEngagement.XtremePush
{
    /// <summary>
    /// adapter interface to access the xpush sdk methods
    /// </summary>
    public interface IXPushDelegate : IUserEngagementTool
    {
        /// <summary>
        /// Opens the push message inbox
        /// </summary>
        void OpenInbox();

        /// <summary>
        /// sets the avaliblity for push messages
        /// </summary>
        /// <param name="sub"></param>
        void SetSubscription(bool sub);

        /// <summary>
        /// sets the external lin gid for the device being able to send
        /// </summary>
        /// <param name="ext"></param>
        void SetExternalId(string ext);

        /// <summary>
        /// gets the list of the push messages
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        void GetPushList(uint offset, uint limit);

        /// <summary>
        /// marks a push message as read
        /// </summary>
        /// <param name="messageId"></param>
        void MarkPushAsRead(string messageId);

        /// <summary>
        /// gets wether push messages are avaliable or not
        /// </summary>
        /// <returns></returns>
        bool GetSubscription();

        /// <summary>
        /// retruans a dictionary with info abaout the device
        ///  Version,SDK Version,Platform, OS Version,Battery Ifno,Storage Info,Network Info,Temperature,Location Permission,Push Notification Permission,Device Tokens
        /// </summary>
        /// <returns></returns>
        IDictionary<string, string> GetDeviceInfo();


    }
}
