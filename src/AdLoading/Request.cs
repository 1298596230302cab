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

		public void A(NetworkCommand command)
		{
			commands.Add(command);
		}

		public int a()
		{
			return commands.Count;
		}

		public NetworkCommand A(int index)
		{
			return commands[index];
		}

		public void A(Error value)
		{
			error = value;
		}

		public Error B()
		{
			return error;
		}

		// clears the error before the request is sent again or handed on
		public void E()
		{
			error = Error.ERROR_NONE;
		}

		// the index of the first command with an error, -1 if none
		public int c()
		{
			return commands.FindIndex(command => command.E());
		}

		public NetworkCommand b()
		{
			int index = c();
			return index < 0 ? null : commands[index];
		}

		public NetworkCommand.ErrorCodes C()
		{
			return b() == null ? NetworkCommand.ErrorCodes.ERROR_OK : b().a();
		}

		public string D()
		{
			return b() == null ? null : b().B();
		}

		// the answer is in: each command's owner is told
		public void A()
		{
			for (int i = 0; i < commands.Count; i++) {
				commands[i].Finish();
			}
		}
	}
}
