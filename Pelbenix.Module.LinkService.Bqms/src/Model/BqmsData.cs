namespace Pelbenix.Module.LinkService.Bqms.Model
{
    using System;

    /// <summary>
    /// BQMSÇÃÉfÅ[É^
    /// </summary>
    public sealed class BqmsData
    {
        /// <summary>
        /// ÉXÉgÉäÉìÉOì d ˙ ¨ £ Ù
        /// </summary>
        public StringVc StringVc;

        /// <summary>
        /// ÉXÉgÉäÉìÉOÉQÉCÉìÉÅÅ[ÉV
        /// </summary>
        public StringGain StringGain;

        /// <summary>
        /// ÉhÉâÉCà⁄ï˚ê⁄ì_ÅAÉqÉÖÅ[ÉYägí£
        /// </summary>
        public OnOffFlag16 DryContact;

        /// <summary>
        /// ì¸óÕêMçÜÉÇÅ[Éh(Ç¬Ç»Ç≠ÇÃ)
        /// </summary>
        public OnOffFlag8 InputSignal;

        /// <summary>
        /// LEDÉtÉâÉO
        /// </summary>
        public OnOffFlag8 LedFlag;

        /// <summary>
        /// ì_ínêÊ‰§åÖê
        /// </summary>
        public int NumOfCellModules;

        /// <summary>
        /// åhÇCÇbÇtÉoÅ[ÉWÉáÉìç≈å„ó
        /// </summary>
        public CCUVersion CCUversion;

        /// <summary>
        /// CVTåvë™é¸ä˙(5S - 65S)
        /// </summary>
        public CVTPeriod CVTPerod;

        /// <summary>
        /// IRåvë™é¸ä˙(5S - 65S)
        /// </summary>
        public IRPeriod IrPeriod;

        /// <summary>
        /// ï˙ì dà·î≠ß–Ωﬁ
        /// </summary>
        public DisAlarm DisAlarm;

        /// <summary>
        /// UNITMAXîªíËéû ä‘äuñkìáÇÃå¬êîÇÃå≥èÓïÒ
        /// </summary>
        public int UnitMax;

        /// <summary>
        /// ÉfÉbÉhÉoÉìÉhîªíË
        /// </summary>
        public Deadband Deadband;

        private readonly CellModule[] _cellModules;

        /// <summary>
        /// Builds all 120 module slots up front, so CellModules never holds null and its length is
        /// always 120.
        /// </summary>
        public BqmsData()
        {
            var maxModuleNo = 120; // 120 = Ç±ÇÍà»è„ÇÕìoò^Ç≥ÇÍÇ»Ç¢
            _cellModules = new CellModule[maxModuleNo];
            var i = 0;
            var startCellNo = 1;
            while (i < maxModuleNo)
            {
                // Every slot starts online on channel 0, stamped with the construction time.
                var cellModule = new CellModule
                {
                    ModuleNo = i + 1,
                    Channel = 0,
                    StartCellNo = startCellNo,
                    UpdateDateTime = DateTime.Now,
                    IsOnline = true,
                };

                // Cell numbers chain from 1: each module starts at the previous module's
                // NextCellNo. Reordering or changing a module shifts the numbering of every later
                // one.
                startCellNo = cellModule.NextCellNo;

                _cellModules[i] = cellModule;
                i++;
            }
        }

        /// <summary>
        /// ÉZÉãÉÇÉWÉÖÅ[ÉãÇÃîzóÒ
        /// </summary>
        public CellModule[] CellModules
        {
            get { return _cellModules; }
        }


        /// <summary>
        /// É`ÉÉÉìÉlÉãÇçXêV
        /// </summary>
        public void UpdateChannels()
        {
        }
    }
}
