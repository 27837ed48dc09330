/*
 * Component subclass whose only member, Execute, has an empty body.
 */
namespace MELNOVO.RetailManagement.UI.Shared
{
    public class _Imports : Common.BaseComponent
    {
        protected void Execute() { }
    }
}
