/*
 * Fills a list row for a section: the subtitle shows the last update, the left icon marks unread
 * sections of non-demo projects, and rows of archived projects are hidden.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Realms.Schema;

namespace Core.UI.Models
{
    public class SectionCell : ImpEntityCellBase<Section>
    {
        public SectionCell()
        {
        }

        public override void SetValues()
        {
            base.SetValues();
            Subtitle = DBEntity.LastUpdateString;
            if (DBEntity.Project?.IsDemo != true && !DBEntity.IsRead)
            {
                LeftImage = ResourceManager.GetIconOfSectionNotify();
            }
            else
            {
                LeftImage = ResourceManager.GetIconOfSection();
            }
                        RightImage = ResourceManager.GetIconOf3dotMenu();

            if (DBEntity.Project!=null)
            {
                // Visibility changes only when a project is attached; otherwise IsVisible keeps
                // its previous value.
                IsVisible = !DBEntity.Project.IsArchived;
            }
                        AspectRatio = Xamarin.Forms.Aspect.AspectFill;
        
        }
    }
}
