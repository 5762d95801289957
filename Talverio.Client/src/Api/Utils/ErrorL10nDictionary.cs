/*
 * Maps server error codes to messages supplied by the caller, falling back to the operation's own
 * details. The static strings are the known codes in the form Group.Reason. A caller registers
 * messages per code with RegisterMessageForErrorCode. GetLocalizedErrorDescription then reads an
 * operation's ErrorCode and returns the registered message, or ErrorDetails when there is no code
 * or no message for it. The backing Dictionary is per instance and unsynchronized, so all
 * registration should finish before lookups run on other threads.
 */
using System;
using System.Collections.Generic;

namespace Talverio.Api.Utils
{
    public class ErrorL10nDictionary
    {
        // Internal

        public static readonly string InternalHandlerLaunchError = "Internal.HandlerLaunchError";
        public static readonly string InternalHandlerFailure = "Internal.HandlerFailure";
        public static readonly string InternalHandlerMisconfigured = "Internal.HandlerMisconfigured";
        public static readonly string InternalDataAccessError = "Internal.DataAccessError";
        /// <summary>
        /// Lookups match the string value "Internal.CodeGenerationFailed", not the field name, and
        /// the two differ here.
        /// </summary>
        public static readonly string InternalCodeGenerationFailure = "Internal.CodeGenerationFailed";

        // Maintenance

        public static readonly string MaintenanceGoingDown = "Maintenance.GoingDown";
        public static readonly string MaintenanceReadOnly = "Maintenance.ReadOnly";

        // Authentication

        public static readonly string AuthenticationClockSkew = "Authentication.ClockSkew";
        public static readonly string AuthenticationUnknownApplication = "Authentication.UnknownApplication";
        public static readonly string AuthenticationUnknownUser = "Authentication.UnknownUser";
        public static readonly string AuthenticationSignatureMismatch = "Authentication.SignatureMismatch";

        // Request
        public static readonly string RequestBadContentType = "Request.BadContentType";

        // EditAccount

        public static readonly string EditAccountInvalidDomain = "EditAccount.InvalidDomain";
        public static readonly string EditAccountInvalidPassword = "EditAccount.InvalidPassword";
        public static readonly string EditAccountDeleted = "EditAccount.Deleted";

        // CreateDrops
        public static readonly string CreateDropMaxSizeExceeded = "CreateDrop.MaxSizeExceeded";
        public static readonly string CreateDropNoSpace = "CreateDrop.NoSpace";
        public static readonly string CreateDropDailyLimitReached = "CreateDrop.DailyLimitReached";
        public static readonly string CreateDropContentTypeMustMatch = "CreateDrop.ContentTypeMustMatch";
        public static readonly string CreateDropInvalidUrl = "CreateDrop.InvalidUrl";
        public static readonly string CreateDropRecursiveLink = "CreateDrop.RecursiveLink";
        public static readonly string CreateDropRemoteStorageOperationFailed = "CreateDrop.RemoteStorageOperationFailed";

        // DeleteDrop
        public static readonly string DeleteDropNoDrop = "DeleteDrop.NoDrop";
        public static readonly string DeleteDropNotOwner = "DeleteDrop.NotOwner";
        public static readonly string DeleteDropAlreadyDeleted = "DeleteDrop.AlreadyDeleted";

        // EditDrop
        public static readonly string EditDropNoUpdateData = "EditDrop.NoUpdateData";
        public static readonly string EditDropInvalidTitle = "EditDrop.InvalidTitle";
        public static readonly string EditDropNotFoundOrNoOwnership = "EditDrop.NotFoundOrNoOwnership";

        // ReadDrop
        public static readonly string ReadDropNoDrop = "ReadDrop.NoDrop";

        /// <summary>
        /// Keyed by error code, with the registered message as the value.
        /// </summary>
        private readonly IDictionary<string, string> messageDictionary;

        public ErrorL10nDictionary()
        {
            messageDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// The message comes first and the error code second, so swapped arguments compile
        /// silently. Registering the same code again replaces the earlier message.
        /// </summary>
        public void RegisterMessageForErrorCode(string message, string errorCode)
        {
            if (message == null)
            {
                throw new System.ArgumentNullException("message cannot be null");
            }
            if (errorCode == null)
            {
                throw new System.ArgumentNullException("errorCode cannot be null");
            }

            // The indexer overwrites an existing entry, whereas Add would throw on a duplicate
            // code.
            messageDictionary[errorCode] = message;
        }

        /// <summary>
        /// Example: with "ReadDrop.NoDrop" registered, an operation carrying that code gets the
        /// registered text. An operation with an unregistered code, or with a null code, gets its
        /// ErrorDetails.
        /// </summary>
        public string GetLocalizedErrorDescription<R>(AbstractServerOperation<R> operation)
        {
            // This check must run before TryGetValue, because a null key makes the Dictionary
            // throw ArgumentNullException.
            if (operation.ErrorCode == null)
            {
                return operation.ErrorDetails;
            }

            string result = null;
            messageDictionary.TryGetValue(operation.ErrorCode, out result);
            // Null messages are rejected at registration, so a null result here only means the
            // code was never registered.
            if (result == null)
            {
                return operation.ErrorDetails;
            }
            return result;
        }
    }
}
