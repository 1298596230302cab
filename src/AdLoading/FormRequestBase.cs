/*
 * Abstract network command base that only forwards its owner and name.
 */
namespace AdLoading
{
    public abstract class FormRequestBase : NetworkCommand
    {
        protected FormRequestBase(State owner, string name) : base(owner, name)
        {
        }
    }
}
