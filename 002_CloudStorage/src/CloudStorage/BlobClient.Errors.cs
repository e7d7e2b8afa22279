/*
 * Turns a stored error response into an ApiException. The text of the given buffer is loaded, and
 * a message is built from the error code plus whichever of the Message, Reason, HeaderName and
 * QueryParameterName elements are present. The finished message is then thrown with code 603 or
 * 600.
 */
#region

using System;
using System.Threading.Tasks;

#endregion

namespace CloudStorage
{
    internal partial class BlobClient : StorageClientBase, IComponentHost, IEventSource, IStorageClient
    {
        protected internal override async Task ParseErrorResponseAsync(TextBuffer context)
        {
            var message = new TextBuffer();
            ((StorageClientBase)this).T();
            try
            {
                ihk.iw(context.x());
                await ihk.S();
                k("/Error/Code");
                // The message always begins with the code put into "Server Error [%s]". The
                // optional parts follow in a fixed order, so a response with a message and a
                // reason reads "Server Error [code]: message (Reason: reason)".
                message.O("Server Error [%s]", new object[] { O() });
                var hasCode = await ((StorageClientBase)this).v("/Error/Message");
                if (hasCode)
                {
                    message.x(": ");
                    message.x(O());
                }

                var hasReason = await ((StorageClientBase)this).v("/Error/Reason");
                if (hasReason)
                {
                    message.x(" (Reason: ");
                    message.x(O());
                    message.L(')');
                }

                var hasHeaderName = await ((StorageClientBase)this).v("/Error/HeaderName");
                if (hasHeaderName)
                {
                    message.x(" (HeaderName: ");
                    message.x(O());
                    message.L(')');
                }

                var hasQueryParameterName = await ((StorageClientBase)this).v("/Error/QueryParameterName");
                if (hasQueryParameterName)
                {
                    message.x(" (QueryParameterName: ");
                    message.x(O());
                    message.L(')');
                }
            }
            catch (Exception)
            {
                // Any exception while reading the response ends the method here without throwing,
                // and the partly built message is dropped.
                return;
            }

            // Code 603 is chosen only when the finished message passes the check against
            // "AuthenticationFailed"; every other parsed response gives 600.
            if (message.ma("AuthenticationFailed"))
                throw new ApiException(603, message.x());
            throw new ApiException(600, message.x());
        }
    }
}
