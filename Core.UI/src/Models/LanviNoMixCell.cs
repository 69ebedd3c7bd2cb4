/*
 * Fills a list row for a concrete mix: the mix name is the title, the last-update text is the
 * subtitle, and the mix icon is on the left.
 */
using Core.DAL;
using Core.DAL.DBModel;
using Core.Utility;

namespace Core.UI.Models
{
    public class LanviNoMixCell : ImpEntityCellBase<ConcreteMix>
    {
        public LanviNoMixCell()
        {
        }

        public override void SetValues()
        {
            base.SetValues();

            Subtitle = DBEntity.LastUpdateString;
            LeftImage = ResourceManager.GetIconOfMix();
            Title = DBEntity.Name;
        }
    }
}
