/*
 * Event types that the protocols post to a connection's owner; they carry no behavior, only the
 * data a handler needs.
 */
namespace AdLoading
{
    using Command = NetworkCommand;

    public abstract class NetworkEvent
    {
    }

    public class ConnectedEvent : NetworkEvent
    {
    }

    public class AuthEvent : NetworkEvent
    {
        /// <summary>
        /// GhostserverProtocol sets this true when a new session id could not be used during login,
        /// and false on protocol or stop errors.
        /// </summary>
        public bool ShouldRetry;

        public AuthEvent(bool shouldRetry)
        {
            ShouldRetry = shouldRetry;
        }
    }

    public class DisconnectedEvent : NetworkEvent
    {
    }

    public class ConnectionErrorEvent : NetworkEvent
    {
    }

    public class CommandErrorEvent : NetworkEvent
    {
        public Command.ErrorCodes ErrorCode;
        public string ErrorMessage;

        public CommandErrorEvent(Command.ErrorCodes errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }

    public class DataEvent : NetworkEvent
    {
        public FormResponse Data;

        public DataEvent(FormResponse data)
        {
            Data = data;
        }
    }
}
