/*
 * A calibration row that edits a mix's maturity and strength as two text fields. Assigning
 * DBEntity copies the entity's formatted strings into Field1 and Field2. When the cell loses
 * focus, each text is parsed back, rejected with a validation message if negative, and written to
 * the entity; a DBEntity change is then raised so the UI refreshes.
 */
using System;
using System.Globalization;
using Core.Utility;
using Core.Utility.Messages;
using Core.Utility.Services;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class ConcreteMixCalibrationCell : ImpEntityCellBaseRightImageCell<LocalConcreteMixCalibration>
    {
        /// <summary>
        /// Db entity
        /// </summary>
        /// <value>The DB entity.</value>
        public override LocalConcreteMixCalibration DBEntity
        {
            get => base.DBEntity;
            set
            {
                // A null assignment is replaced by a new entity, so SetValues and OnUnfocused can
                // always dereference DBEntity.
                base.DBEntity = value ?? new LocalConcreteMixCalibration();
                SetValues();
                OnPropertyChanged("DBEntity");
            }
        }

        protected override void OnUnfocused()
        {
            base.OnUnfocused();
            // filter data type
            if (Field1 != null)
            {
                double output;
                // Tries the current culture first, then any number style under the invariant
                // culture. If both fail, output stays 0.
                bool parsed = double.TryParse(Field1, out output);
                if (!parsed)
                {
                    parsed = double.TryParse(Field1, System.Globalization.NumberStyles.Any,
                                       CultureInfo.InvariantCulture, out output);
                }

                // cannot negative
                if (output < 0)
                {
                    // For input such as "-3", the message with code 0 is sent and the field is
                    // cleared. The early return also skips Field2 and the final DBEntity
                    // notification.
                    MessagingCenter.Send<object, Message>(this, "message", new Message
                    {
                        Text = StringService.GetLocalizedString("new_mix_warning_message_maturity_cannot_negative"),
                        Code = 0,
                        Type = MessageType.VALIDATION_FAIL,
                    });

                    Field1 = null;
                    return;
                }

                // Text that cannot be parsed, such as "abc", leaves output at 0. It passes the
                // sign check and is replaced by the entity's current maturity string, which undoes
                // the edit.
                if (parsed)
                    DBEntity.Maturity = output;
                else
                    Field1 = DBEntity.MaturityString;
            }
            if (Field2 != null)
            {
                double output;
                bool parsed = double.TryParse(Field2, out output);
                if (!parsed)
                {
                    parsed = double.TryParse(Field2, System.Globalization.NumberStyles.Any,
                                       CultureInfo.InvariantCulture, out output);
                }

                // cannot negative
                if (output < 0)
                {
                    // Code 1 tells the strength warning apart from the maturity warning, which
                    // uses code 0.
                    MessagingCenter.Send<object, Message>(this, "message", new Message
                    {
                        Text = StringService.GetLocalizedString("new_mix_warning_message_strength_cannot_negative"),
                        Code = 1,
                        Type = MessageType.VALIDATION_FAIL
                    });

                    Field2 = null;
                    return;
                }
                if (parsed)
                    DBEntity.Strength = output;
                else
                    Field2 = DBEntity.StrengthString;
            }



            // Raised after both fields are handled, so listeners see maturity and strength updated
            // together.
            OnPropertyChanged("DBEntity");
        }

        public void SetValues()
        {
            // Shows the entity's formatted strings rather than the raw doubles, so the text fields
            // hold display text that OnUnfocused parses back.
            Field1 = DBEntity.MaturityString;
            Field2 = DBEntity.StrengthString;
        }
    }
}
