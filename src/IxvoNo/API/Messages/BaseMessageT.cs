/*
 * Turns one server answer into the outcome of a pooled promise. ClaimResponse(Packet) calls the
 * overridable PacketToRX to read the error byte and any result. It resolves with that result when
 * the code is ERROR_NONE, and otherwise rejects with an exception picked by ToException. A parse
 * failure is wrapped in an InvalidOperationException and sent through ClaimResponse(Exception),
 * which also raises OnException unless the cause is a DisconnectException. Subclasses override
 * only PacketToRX, and they must read fields in the exact order the server writes them.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;

namespace IxvoNo.API.Messages
{
    public abstract class BaseMessage<T> : BaseMessage
    {
        private readonly Deferred<T> promise = Deferred<T>.GetFromPool();

        public IPromise<T> Promise => promise;

        /// <summary>
        /// A queued message counts as done, so anyone waiting on Promise gets default(T), for
        /// example null for array results.
        /// </summary>
        public override void ClaimResponse() => promise.Resolve(default);

        public override void ClaimResponse(Exception ex)
        {
            // A disconnect only rejects the promise, while every other exception is first reported
            // to OnException listeners.
            if (!(ex is DisconnectException))
                RaiseException(ex);
            promise.Reject(ex);
        }

        public override void ClaimResponse(Packet response)
        {
            T result;
            ServerError error;
            try
            {
                PacketToRX(response, out result, out error);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and the opcode in the
                // message tells which request's answer failed to parse.
                ClaimResponse(new InvalidOperationException($"can't parse the answer to {Request.opCode}: {ex.Message}", ex));
                return;
            }
            // Server error codes reject without raising OnException, and whatever PacketToRX left
            // in result is thrown away.
            if (error == ServerError.ERROR_NONE)
                promise.Resolve(result);
            else
                promise.Reject(ToException(error));
        }

        /// <summary>
        /// reads the answer: its error code and, when there is none, the result
        /// </summary>
        protected virtual void PacketToRX(Packet packet, out T response, out ServerError error)
        {
            // The default reads only the error byte and leaves the result as default(T), which
            // fits answers that carry no payload.
            error = (ServerError)packet.ReadByte();
            response = default;
        }

        /// <summary>
        /// ERROR_NOT_FOUND, ERROR_FILE_NOT_FOUND and RECORD_NOT_FOUND all map to NotFoundException,
        /// and any code without its own case falls back to ServerErrorException holding that code.
        /// </summary>
        private static Exception ToException(ServerError error)
        {
            switch (error)
            {
                case ServerError.ERROR_NOT_FOUND:
                case ServerError.ERROR_FILE_NOT_FOUND:
                case ServerError.RECORD_NOT_FOUND:
                    return new NotFoundException(error.ToString());
                case ServerError.ERROR_ALREADY_EXISTS:
                case ServerError.ERROR_EMAIL_ALREADY_EXISTS:
                    return new AlreadyExistsException(error.ToString());
                case ServerError.ERROR_DISCONNECTED:
                    return new DisconnectException(error.ToString());
                case ServerError.EMAIL_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyEmailException(error.ToString());
                case ServerError.PASSWORD_CAN_NOT_BE_EMPTY:
                    return new ErrorEmptyUserPasswordException(error.ToString());
                default:
                    return new ServerErrorException(error);
            }
        }
    }
}
