// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
namespace BrisaNia_InfrastructureWPF.Controls.Infrastructure
{
    /// <summary>Base of the view models of controls: always part of a parent view model.</summary>
    public abstract class ControlViewModelBase : ViewModelBase
    {
        protected ControlViewModelBase(ViewModelBase parent)
            : base(parent)
        {
        }
    }
}
