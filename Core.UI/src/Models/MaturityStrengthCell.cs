/*
 * A right-image cell bound to a ConcreteMixCalibration entity, adding nothing to its base.
 */
using Core.Utility;
using Core.Utility.Custom;
using Core.DAL.DBModel;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class MaturityStrengthCell : ImpEntityCellBaseRightImageCell<ConcreteMixCalibration>
    {
    }
}
