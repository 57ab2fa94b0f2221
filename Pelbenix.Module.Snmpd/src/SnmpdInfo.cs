/*
 * Maps each bank to a read-only SNMP subtree under 1.3.6.1.4.1.33558.10.<bank.Oid>. BmsSnmp holds
 * one BankObject per bank from the server's bank list, and each BankObject groups an info table, a
 * data table, a table per cell and an alarm table. Lookups ask each group in turn and return the
 * first scalar found. The info scalars in this file read bank fields when requested, encode text
 * with the shared Option's encoding, and throw AccessFailureException on every SET.
 */
using Pelbenix.Bms.DataAccessLayer;
using Lextm.SharpSnmpLib.Pipeline;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lextm.SharpSnmpLib;
using Pelbenix.Bms.Domain;
using Pelbenix.Bms.ServerLayer;

namespace Pelbenix.Module.Snmpd
{
    /// <summary>
    /// Holds six scalars at bank.1.1.0 through bank.1.6.0; GETNEXT returns the first listed object
    /// past the request, so the list must stay in ascending OID order.
    /// </summary>
    class BankInfoTable : TableObject
    {
        private readonly IList<ScalarObject> _elements = new List<ScalarObject>();

        public BankInfoTable(Bank bank, Option option)
        {
            _elements.Add(new BankNameObject(bank, option));
            _elements.Add(new IpObject(bank));
            _elements.Add(new DeviceTypeObject(bank, option));
            _elements.Add(new NumOfCellsObject(bank, option));
            _elements.Add(new StatusObject(bank, option));
            _elements.Add(new PeriodObject(bank, option));
        }

        protected override IEnumerable<ScalarObject> Objects
        {
            get { return _elements; }
        }
    }

    class BankNameObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly Option _option;

        public BankNameObject(Bank bank, Option option)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.1.0", Oid.BmsOid, bank.Oid)) //1.1
        {
            _bank = bank;
            _option = option;
        }

        public override ISnmpData Data
        {
            get
            {
                // The name is read on every GET, so a renamed bank shows without a rebuild.
                return new OctetString(_bank.Name, _option.Encoding);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    class IpObject : ScalarObject
    {
        private readonly IP _ip;

        public IpObject(Bank bank)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.2.0", Oid.BmsOid, bank.Oid)) //1.2
        {
            if (System.Net.IPAddress.TryParse(bank.DeviceInfo.LinkInfo.Split(':')[0], out System.Net.IPAddress ipTmp))
            {
                _ip = new IP(ipTmp.ToString());
            }
        }

        public override ISnmpData Data
        {
            get
            {
                // Unlike the other scalars this value is fixed when the object is built and is
                // null when the parse failed.
                return _ip;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    class DeviceTypeObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly Option _option;

        public DeviceTypeObject(Bank bank, Option option)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.3.0", Oid.BmsOid, bank.Oid)) //1.3
        {
            _bank = bank;
            _option = option;
        }

        public override ISnmpData Data
        {
            get
            {
                return new OctetString(_bank.DeviceInfo.DeviceType.ToString(), _option.Encoding);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    class NumOfCellsObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly Option _option;

        public NumOfCellsObject(Bank bank, Option option)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.4.0", Oid.BmsOid, bank.Oid)) //1.4
        {
            _bank = bank;
            _option = option;
        }

        public override ISnmpData Data
        {
            get
            {
                // The cell count is sent as decimal text in an OctetString, not as an SNMP
                // integer.
                return new OctetString(_bank.NumOfCells.ToString(), _option.Encoding);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    class StatusObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly Option _option;

        public StatusObject(Bank bank, Option option)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.5.0", Oid.BmsOid, bank.Oid)) //1.5
        {
            _bank = bank;
            _option = option;
        }

        public override ISnmpData Data
        {
            get
            {
                // "T" is returned only for DeviceState.NORMAL; every other state reports "S".
                return new OctetString(_bank.DeviceInfo.DeviceState == DeviceState.NORMAL ? "T" : "S", _option.Encoding);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    class PeriodObject : ScalarObject
    {
        private readonly Bank _bank;
        private readonly Option _option;

        public PeriodObject(Bank bank, Option option)
            : base(string.Format(CultureInfo.InvariantCulture, "{0}.{1}.1.6.0", Oid.BmsOid, bank.Oid)) //1.6
        {
            _bank = bank;
            _option = option;
        }

        public override ISnmpData Data
        {
            get
            {
                return new OctetString(_bank.DeviceInfo.Period.ToString(), _option.Encoding);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }

    /// <summary>
    /// BMS SNMP
    /// </summary>
    public class BmsSnmp : SnmpObjectBase
    {
        private readonly Option _option;

        private readonly IList<BankObject> _elements = new List<BankObject>();

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="option"></param>
        public BmsSnmp(Option option)
        {
            _option = option;
        }

        /// <summary>
        /// Bank 목록
        /// </summary>
        public void LoadElements()
        {
            // Clearing first makes a repeated call replace the bank objects rather than add a
            // second set.
            _elements.Clear();
            foreach (var item in ServerContext.Instance.BankDbContainer.ToSnmpBankArray())
            {
                _elements.Add(new BankObject(item, _option));
            }
        }

        public override ScalarObject MatchGetNext(ObjectIdentifier id)
        {
            // The first bank with an OID past the request wins, so a walk moves bank by bank only
            // while ToSnmpBankArray returns banks in ascending bank.Oid order.
            return _elements.Select(bankObject => bankObject.MatchGetNext(id)).FirstOrDefault(so => so != null);
        }

        public override ScalarObject MatchGet(ObjectIdentifier id)
        {
            // A GET for ...10.5.1.1 is widened to ...10.5.1.1.0 so that it finds the scalar
            // instance registered with the trailing .0.
            CheckEnd(ref id);

            return _elements.Select(o => o.MatchGet(id)).FirstOrDefault(result => result != null);
        }

        void CheckEnd(ref ObjectIdentifier id)
        {
            // The test is on the text, so ...1.10 does not end with ".0" and gets ".0" appended,
            // while ...1.1.0 is left unchanged.
            if (!id.ToString().Trim().EndsWith(".0"))
            {
                id = new ObjectIdentifier(id.ToString() + ".0");
            }
        }
    }

    class BankObject : SnmpObjectBase
    {
        private readonly BankInfoTable _bankInfo;
        private readonly BankDataTable _bankData;
        private readonly BankAlarmTable _bankAlarm;
        private readonly CellTable[] _cellTables;

        public BankObject(BankDb bankDb, Option option)
        {
            _bankInfo = new BankInfoTable(bankDb.Bank, option);
            _bankData = new BankDataTable(bankDb.Bank, option);
            _bankAlarm = new BankAlarmTable(bankDb.Bank, option);
            // The array is sized by cell count and indexed by CellNo - 1, so cells must be
            // numbered 1 to Count; a number above Count throws IndexOutOfRangeException.
            _cellTables = new CellTable[bankDb.CellList.Count()];
            foreach (var cell in bankDb.CellList)
                _cellTables[cell.CellNo - 1] = new CellTable(bankDb.Bank, cell.CellNo, option);
        }

        /// <summary>
        /// Tables are asked in OID order: info (.1), data (.2), cells (.3) in cell-number order, then alarm (.4).
        /// </summary>
        public override ScalarObject MatchGetNext(ObjectIdentifier id)
        {
            ScalarObject result = _bankInfo.MatchGetNext(id);

            if (result == null)
            {
                result = _bankData.MatchGetNext(id);
            }

            if (result == null)
            {
                // Cells are asked before the alarm table so a walk visits .3 before .4; the array
                // is in cell-number order because of the CellNo - 1 index.
                foreach (var cell in _cellTables)
                {
                    result = cell.MatchGetNext(id);
                    if (result != null) return result;
                }
            }
            if (result == null)
            {
                result = _bankAlarm.MatchGetNext(id);
            }

            return result;
        }

        public override ScalarObject MatchGet(ObjectIdentifier id)
        {
            // For an exact GET the order of tables does not matter, since at most one table holds
            // a given OID.
            ScalarObject result = _bankInfo.MatchGet(id);

            if (result == null)
            {
                result = _bankData.MatchGet(id);
            }

            if (result == null)
            {
                result = _bankAlarm.MatchGet(id);
            }

            if (result == null)
            {
                for (int index = 0; index < _cellTables.Length; index++)
                {
                    var cell = _cellTables[index];
                    result = cell.MatchGet(id);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return result;
        }
    }
}
