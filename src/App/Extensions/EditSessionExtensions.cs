/*
 * Wraps edit session submission so a constraint violation is logged and turned into a null result
 * instead of an exception.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class EditSessionExtensions
    {
        /// <summary>
        /// Invokes <see cref="IOperationService.SubmitChanges"/> and catching <see cref="ConstraintViolationException"/> exception. 
        /// </summary>
        /// <param name="editSession"></param>
        /// <param name="operationService"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService, ICredentials credentials)
        {
            try
            {
                // Any exception type other than ConstraintViolationException propagates unchanged.
                return operationService.SubmitChanges(editSession, credentials);
            }
            catch (ConstraintViolationException ex)
            {
                Log.Error("Failed to apply changes from session: {ErrorMessage}", ex.Message);
                // Callers must treat null as changes not applied.
                return null;
            }
        }
    }
}
