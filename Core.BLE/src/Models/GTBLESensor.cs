/*
 * Abstract base giving sensors one scope classification.
 */
using Core.BLE.Services;

namespace Core.BLE.Models
{
    public abstract class GTBLESensor
    {
        #region  Definition
        public enum ScopeTypes
        {
            None,
            ExcludedByProject,
            IncludedBySection,
            IncludedByApp
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Starts as None, the enum's first value, until a scope is assigned.
        /// </summary>
        public ScopeTypes DeviceIsIn { get; set; }
        #endregion
    }
}
