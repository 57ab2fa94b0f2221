namespace Midarel.A2A.Models
{
    /// <summary>
    /// Interface        : <IUserSetting>
    /// Class Name       : <UserSetting.cs>
    /// </summary>
    public interface IUserSetting
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the output for excel.
        /// </summary>
        /// <value>
        /// The output for excel.
        /// </value>
        OutputSetting OutputExcel { get; set; }

        /// <summary>
        /// Gets or sets the output print.
        /// </summary>
        /// <value>
        /// The output print.
        /// </value>
        OutputSetting OutputPrint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is secret mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is secret mode; otherwise, <c>false</c>.
        /// </value>
        bool IsSecretMode { get; set; }

         /// <summary>
        /// Gets or sets a value indicating whether this instance is changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changes; otherwise, <c>false</c>.
        /// </value>
        bool IsChanges { get; set; }

        /// <summary>
        /// Gets or sets the setting file path.
        /// </summary>
        /// <value>
        /// The setting file path.
        /// </value>
        string SettingFilePath { get; set; }

        /// <summary>
        /// Gets or sets the psychrometric setting.
        /// </summary>
        /// <value>
        /// The psychrometric setting.
        /// </value>
        PsychrometricSetting PsychrometricSetting { get; set; }

        /// <summary>
        /// Gets or sets the process setting.
        /// </summary>
        /// <value>
        /// The process setting.
        /// </value>
        ProcessSetting ProcessSetting { get; set; }
        /// <summary>
        /// Gets the model specifications.
        /// </summary>
        /// <value>
        /// The model specifications.
        /// </value>
        ModelSpecificationCollection ModelSpecifications { get; }

        /// <summary>
        /// Gets or sets the temporary setting.
        /// </summary>
        /// <value>
        /// The temporary setting.
        /// </value>
        TemporarySetting TemporarySetting { get; set; }

        #endregion Public Properties

    }
}
