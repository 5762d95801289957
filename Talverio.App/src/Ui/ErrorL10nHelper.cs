/*
 * Turns server error codes into localized messages. Its one shared instance is created lazily
 * through Default. The constructor registers one Strings message for each known error code in an
 * ErrorL10nDictionary. LocalizedError then asks that dictionary to describe a server operation's
 * error.
 */
using Talverio.Api;
using Talverio.Api.Utils;
using Talverio.App.I18n;

namespace Talverio.App.Ui {
    public class ErrorL10nHelper {
        /// <summary>
        /// Each instance has its own dictionary, filled once by the constructor.
        /// </summary>
        private readonly ErrorL10nDictionary dictionary = new ErrorL10nDictionary();

        private static readonly object mutex = new object();
        /// <summary>
        /// Volatile, so a thread that finds the reference set sees a fully built instance.
        /// </summary>
        private static volatile ErrorL10nHelper instance;

        /// <summary>
        /// Double-checked locking. The first check skips the lock once the instance exists. The
        /// second check, inside the lock, stops two threads that both saw null from each building
        /// one. The constructor is public, so other instances can still be made directly.
        /// </summary>
        public static ErrorL10nHelper Default {
            get {
                if (instance == null) {
                    lock (mutex) {
                        if (instance == null) {
                            instance = new ErrorL10nHelper();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Fills the dictionary straight away, so LocalizedError can be used as soon as the object
        /// exists.
        /// </summary>
        public ErrorL10nHelper() {
            PopulateDictionary();
        }

        /// <summary>
        /// Generic over the operation's result type, so any server operation can be described
        /// through the same dictionary.
        /// </summary>
        public string LocalizedError<R>(AbstractServerOperation<R> operation) {
            return dictionary.GetLocalizedErrorDescription(operation);
        }

        /// <summary>
        /// Each call pairs a Strings message (first argument) with an error code constant (second).
        /// Each Strings value is read once here, when the helper is built, and the dictionary keeps
        /// the text it had at that moment.
        /// </summary>
        private void PopulateDictionary() {
            // Internal
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Internal_HandlerLaunchError, 
                ErrorL10nDictionary.InternalHandlerLaunchError);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Internal_HandlerFailure, 
                ErrorL10nDictionary.InternalHandlerFailure);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Internal_HandlerMisconfigured, 
                ErrorL10nDictionary.InternalHandlerMisconfigured);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Internal_DataAccessError, 
                ErrorL10nDictionary.InternalDataAccessError);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Internal_CodeGenerationFailure, 
                ErrorL10nDictionary.InternalCodeGenerationFailure);

            // Maintenance
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Maintenance_GoingDown, 
                ErrorL10nDictionary.MaintenanceGoingDown);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Maintenance_ReadOnly, 
                ErrorL10nDictionary.MaintenanceReadOnly);

            // Authentication
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Authentication_ClockSkew, 
                ErrorL10nDictionary.AuthenticationClockSkew);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Authentication_UnknownApplication, 
                ErrorL10nDictionary.AuthenticationUnknownApplication);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Authentication_UnknownUser, 
                ErrorL10nDictionary.AuthenticationUnknownUser);
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Authentication_SignatureMismatch, 
                ErrorL10nDictionary.AuthenticationSignatureMismatch);

            // Request
            dictionary.RegisterMessageForErrorCode(
                Strings.ServerError_Request_BadContentType, 
                ErrorL10nDictionary.RequestBadContentType);

            // Edit account
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditAccount_InvalidDomain, ErrorL10nDictionary.EditAccountInvalidDomain);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditAccount_InvalidPassword, ErrorL10nDictionary.EditAccountInvalidPassword);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditAccount_Deleted, ErrorL10nDictionary.EditAccountDeleted);

            // Create drop
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_MaxSizeExceeded, ErrorL10nDictionary.CreateDropMaxSizeExceeded);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_NoSpace, ErrorL10nDictionary.CreateDropNoSpace);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_DailyLimitReached, ErrorL10nDictionary.CreateDropDailyLimitReached);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_ContentTypeMustMatch, ErrorL10nDictionary.CreateDropContentTypeMustMatch);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_InvalidUrl, ErrorL10nDictionary.CreateDropInvalidUrl);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_RecursiveLink, ErrorL10nDictionary.CreateDropRecursiveLink);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_CreateDrop_RemoteStorageOperationFailed, ErrorL10nDictionary.CreateDropRemoteStorageOperationFailed);

            // Delete drop
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_DeleteDrop_NoDrop, ErrorL10nDictionary.DeleteDropNoDrop);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_DeleteDrop_NotOwner, ErrorL10nDictionary.DeleteDropNotOwner);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_DeleteDrop_AlreadyDeleted, ErrorL10nDictionary.DeleteDropAlreadyDeleted);
            
            // Edit drop
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditDrop_NoUpdateData, ErrorL10nDictionary.EditDropNoUpdateData);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditDrop_InvalidTitle, ErrorL10nDictionary.EditDropInvalidTitle);
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_EditDrop_NotFoundOrNoOwnership, ErrorL10nDictionary.EditDropNotFoundOrNoOwnership);

            // Read drop
            dictionary.RegisterMessageForErrorCode(Strings.ServerError_ReadDrop_NoDrop, ErrorL10nDictionary.ReadDropNoDrop);
        }
    }
}
