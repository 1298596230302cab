/*
 * Sends the startqualifyingmode network command; on a reply without error it reads field 0 into
 * QualifyingToken and field 1 into QualifyingUrl and returns true.
 */
namespace Client
{
    public class StartQualifyingModeRequest : AdLoading.NetworkCommand
    {
        public StartQualifyingModeRequest(State stateOwner)
            : base(stateOwner, "startqualifyingmode")
        {
        }

        public override bool Execute()
        {
            if (!HasError())
            {
                this.GetField("0", out QualifyingToken);
                this.GetField("1", out QualifyingUrl);

                return true;
            }
            // On error both strings stay unset.
            return false;
        }

        public string QualifyingUrl;
        public string QualifyingToken;
    }
}
