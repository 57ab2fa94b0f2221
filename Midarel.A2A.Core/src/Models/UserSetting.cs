using Midarel.A2A.Manager;
using Midarel.A2A.Utilities;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Class Type:     UserSetting
    /// Summary:        Setting
    ///                 Menu Status
    /// Remark:         -
    /// Initial Date:   2012.04.10
    /// Update Date:    2012.04.25
    /// </summary>
    public class UserSetting : IUserSetting
    {
        /// <summary>
        /// Gets or sets the output for excel.
        /// </summary>
        /// <value>
        /// The output for excel.
        /// </value>
        public OutputSetting OutputExcel { get; set; }

        /// <summary>
        /// Gets or sets the output print.
        /// </summary>
        /// <value>
        /// The output print.
        /// </value>
        public OutputSetting OutputPrint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is secret mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is secret mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsSecretMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changes; otherwise, <c>false</c>.
        /// </value>
        public bool IsChanges { get; set; }

        /// <summary>
        /// Gets or sets the setting file path.
        /// </summary>
        /// <value>
        /// The setting file path.
        /// </value>
        public string SettingFilePath { get; set; }

        /// <summary>
        /// Gets or sets the psychrometric setting.
        /// </summary>
        /// <value>
        /// The psychrometric setting.
        /// </value>
        public PsychrometricSetting PsychrometricSetting { get; set; }

        /// <summary>
        /// Gets or sets the process setting.
        /// </summary>
        /// <value>
        /// The process setting.
        /// </value>
        public ProcessSetting ProcessSetting { get; set; }

        /// <summary>
        /// Gets the model specifications.
        /// </summary>
        /// <value>
        /// The model specifications.
        /// </value>
        public ModelSpecificationCollection ModelSpecifications { get; private set; }

        /// <summary>
        /// Gets or sets the temporary setting.
        /// </summary>
        /// <value>
        /// The temporary setting.
        /// </value>
        public TemporarySetting TemporarySetting { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSetting"/> class.
        /// </summary>
        public UserSetting()
        {
            OutputExcel = new OutputSetting();
            OutputPrint = new OutputSetting();
            IsSecretMode = false;
            IsChanges = false;
            // Empty rather than null, so callers can test the path without a null check.
            SettingFilePath = string.Empty;
            PsychrometricSetting = new PsychrometricSetting();
            this.ProcessSetting = new ProcessSetting();
            this.TemporarySetting = new TemporarySetting();

            // The specification file is read on every construction of UserSetting, so creating one
            // touches the disk and can fail if the "Model" key or the file is missing.
            ModelSpecificationManager modelSpecManager = new ModelSpecificationManager();
            // The "Model" app setting is taken as a path relative to the executable's folder, e.g.
            // "Data\Model.xml" becomes "<exe folder>\Data\Model.xml".
            ModelSpecifications = modelSpecManager.Read(ApplicationUtility.GetAppPath(ApplicationUtility.GetAppSetting("Model")));
        }
    }
}
