/*
 * Project list row that shows the last archive time for archived projects and the last update time
 * otherwise. The notify icon marks projects not yet read.
 */
using Core.Utility;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class ProjectCell : ImpEntityCellBase<DAL.DBModel.Project>
    {
        public override void SetValues()
        {
            base.SetValues();
            if (DBEntity.IsArchived)
            {
                Subtitle = DBEntity.LastArchiveString;
            }
            else
            {
                Subtitle = DBEntity.LastUpdateString;
            }

            // Demo projects never get the notify icon, whether read or not.
            if (!DBEntity.IsDemo && !DBEntity.IsRead)
            {
                LeftImage = ResourceManager.GetIconOfProjectNotify();
            }
            else
            {
                LeftImage = ResourceManager.GetIconOfProject();
            }

            RightImage = ResourceManager.GetIconOf3dotMenu();
            AspectRatio = Aspect.AspectFill;
            IsVisible = true;
        }
    }
}
