/*
 * Contract for a two-field input form: two text values with their titles, add and cancel commands,
 * and a flag that enables the add action.
 */
using System.Windows.Input;

namespace Core.Utility.Custom
{
    public interface ICustomInputLayoutWithTwoInputs
    {
        string Field1 { get; set; }

        string Field2 { get; set; }

        string Title1 { get; set; }

        string Title2 { get; set; }

        ICommand AddData { get; set; }

        ICommand CancelData { get; set; }

        bool IsAddEnabled { get; set; }
    }
}
