/*
 * Carries the result of an access check: whether access is valid, and a message for when it is
 * denied.
 */
namespace LorroLor.Moderation2.API.Models
{
    public struct AccessGrant
    {
        public bool Valid { get; set; }
        public string DenyMessage { get; set; }

        public AccessGrant(bool valid, string message = null)
        {
            Valid = valid;
            DenyMessage = message;
        }

        /// <summary>
        /// A one-argument call such as Accept binds to this constructor instead of the
        /// optional-parameter one, so accepted grants carry an empty message, not null.
        /// </summary>
        public AccessGrant(bool valid)
        {
            Valid = valid;
            DenyMessage = string.Empty;
        }

        public static AccessGrant Accept() => new AccessGrant(true);
        public static AccessGrant Deny(string message) => new AccessGrant(false, message);
    }
}
