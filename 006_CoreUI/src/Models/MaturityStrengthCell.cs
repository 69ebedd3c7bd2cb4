using Core.Utility;
using Core.Utility.Custom;
using Core.DAL.DBModel;
using Xamarin.Forms;
using Core.DAL.Enums;

namespace Core.UI.Models
{
    public class MaturityStrengthCell : ImpEntityCellBaseRightImageCell<ConcreteMixCalibration>
    {
    }
}
