using System;
using Midarel.A2A.Framework;

namespace Midarel.A2A.Models
{
    /// <summary>
    /// Remrak :       <ProcessSetting.cs File>
    /// User Setting
    /// 
    /// Class Name:     <ProcessSetting Class>.
    /// Creation Date:  <09.08.2012>
    /// </summary>
    public class ProcessSetting : DomainObject
    {
        /// <summary>
        /// Summary   : Get the property
        /// Default constructor
        /// </summary>
        public ProcessSetting()
        {

        }

        /// <summary>
        /// Gets or sets the type of the process window.
        /// </summary>
        /// <value>
        /// The type of the process window.
        /// </value>
        public Type ProcessWindowType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is after visible.
        /// </summary>
        /// <value>
        /// Is Show After Process window Close
        /// </value>
        public bool IsAfterVisible { get; set; }
    }
}
