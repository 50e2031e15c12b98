// Stand-in for the maker's BrisaNia_InfrastructureWPF library, which is not available: a small working replacement with only the members this product calls.
using System.Windows.Controls;

namespace BrisaNia_InfrastructureWPF.Controls
{
    /// <summary>The text box of a search filter.</summary>
    public class SearchTextBox : TextBox
    {
    }
}
