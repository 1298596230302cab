namespace AdLoading
{
	// A message the server pushes on its own (game start), read into key/value fields.
	public class FormResponse : NetworkCommand
	{
		public FormResponse() : base(null, string.Empty)
		{
		}
	}
}
