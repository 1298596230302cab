using System.Collections.Generic;

namespace AdLoading
{
	// The commands sent to the game server in one go, and what went wrong with them. Also called CommandQueue.
	public class Request
	{
		public enum Error
		{
			ERROR_NONE,
			ERROR_PROTOCOL,
			ERROR_STOPPED,
			ERROR_COMMAND,
			ERROR_CONNECTION
		}

		private readonly List<NetworkCommand> commands = new List<NetworkCommand>();
		private Error error;

		public void AddCommand(NetworkCommand command)
		{
			commands.Add(command);
		}

		public int GetCommandCount()
		{
			return commands.Count;
		}

		public NetworkCommand GetCommand(int index)
		{
			return commands[index];
		}

		public void SetError(Error value)
		{
			error = value;
		}

		public Error GetError()
		{
			return error;
		}

		// clears the error before the request is sent again or handed on
		public void ClearError()
		{
			error = Error.ERROR_NONE;
		}

		// the index of the first command with an error, -1 if none
		public int GetErrorIndex()
		{
			// Errors are kept per command, and the request reports the first failing one, e.g.
			// command 0 ok with 1 and 2 failed gives 1.
			return commands.FindIndex(command => command.HasError());
		}

		public NetworkCommand GetErrorCommand()
		{
			int index = GetErrorIndex();
			return index < 0 ? null : commands[index];
		}

		public NetworkCommand.ErrorCodes GetErrorCode()
		{
			// ERROR_OK and a null message mean no command failed.
			return GetErrorCommand() == null ? NetworkCommand.ErrorCodes.ERROR_OK : GetErrorCommand().GetErrorCode();
		}

		public string GetErrorMessage()
		{
			return GetErrorCommand() == null ? null : GetErrorCommand().GetErrorMessage();
		}

		// the answer is in: each command's owner is told
		public void Complete()
		{
			// Owners are told in command order.
			for (int i = 0; i < commands.Count; i++) {
				commands[i].Finish();
			}
		}
	}
}
