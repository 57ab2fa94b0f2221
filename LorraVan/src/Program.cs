/*
 * Entry point that runs the server either as a console program or as a Windows service. When
 * launched interactively, the arguments joined into one string choose between running in the
 * console and installing or uninstalling the executable as a service. Otherwise the service base
 * runs Snet2Demone. Console mode builds an Autofac container holding the shared linker context and
 * server context, then drives SnetServer through Init, Start and Stop around a wait for Enter.
 * Private helpers fill ServerContext with sample banks, cells, devices and alarm standards.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using Autofac;
using Pelbenix.Bms.ServerLayer;
using Pelbenix.Linkers;
using Pelbenix.Bms.Domain;

namespace LorraVan
{
    class Program
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {
            // Attached first, so an exception escaping any thread in the rest of Main is logged
            // before the process ends.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            if (Environment.UserInteractive)
            {
                // The arguments are joined with no separator, so "--install" and the pair "--in"
                // "stall" select the same case; any unmatched string does nothing and Main
                // returns.
                var strArg = string.Concat(args);
                switch (strArg)
                {
                    case "":
                        ConsoleRun();
                        break;
                    case "--install":
                        ManagedInstallerClass.InstallHelper(new[] {Assembly.GetExecutingAssembly().Location});
                        break;
                    case "--uninstall":
                        ManagedInstallerClass.InstallHelper(new[] {"/u", Assembly.GetExecutingAssembly().Location});
                        break;
                    case "--console":
                        ConsoleRun();
                        break;
                }
            }
            else
            {
                var servicesToRun = new ServiceBase[]
                {
                    new Snet2Demone()
                };
                ServiceBase.Run(servicesToRun);
            }
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast to Exception and logged with its stack trace.
            var ex = (Exception) e.ExceptionObject;
            log.Error(ex.ToString());
        }

        private static void ConsoleRun()
        {
            var builder = new ContainerBuilder();
            // Both registrations are existing singletons, so SnetServer and every service it
            // resolves share one linker context and one ServerContext.
            builder.RegisterInstance(LinkerContext.Default).As<ILinkerContext>();
            builder.RegisterInstance(ServerContext.Instance);

            var container = builder.Build();
            
            var snetServer = new SnetServer(container);

            try
            {
                snetServer.Init();
                snetServer.Start();
                Console.WriteLine("server start");
                // Blocks until Enter is pressed; Stop runs only after that.
                Console.ReadLine();
                snetServer.Stop();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Keeps the window open after shutdown or after an exception is printed.
            Console.Read();
        }
        

        /// <summary>
        /// 테스트용 200셀 설비 초기화
        /// </summary>
        /// <param name="container"></param>
        private static void InitTestData200(IContainer container)
        {
            // Each i gives one bank and one device with ids made by padding i to twelve digits;
            // for i = 7 the suffix is 000000000007, so the 200 ids never collide.
            for (var i = 0; i < 200; i++)
            {
                var bankId = Guid.Parse("00000001-0000-0000-0000-" + i.ToString("000000000000"));
                var bank = new Bank
                {
                    Id = bankId,
                    Name = $"bank {i}",
                    AlarmSummary = new AlarmSummary(),
                    BankInfo = new BankInfo
                    {
                        BatteryVoltage = 2.0,
                        Capacity = 100.0
                    },
                    AlarmStandards = CreateDefaultAlarmStandard(),
                    CellStatistic = new CellStatistic(),
                };
                AddCell(bank, 192);

                var linkInfo = $"127.0.0.{i}";
                var deviceInfo = CreateDeviceInfo(Guid.Parse("00000002-0127-0000-0001-" + i.ToString("000000000000")), linkInfo);
                // CreateDeviceInfo returns a CMU marked Offline, so these two values are
                // overridden here.
                deviceInfo.DeviceType = DeviceType.HMU;
                deviceInfo.MonitorState = MonitorState.Online;
                // The key map, device-to-bank map and registered container are all filled, so a
                // connecting linker with this key is treated as a registered device.
                ServerContext.Instance.KeyDeviceIdMap.TryAdd(deviceInfo.LinkInfo, deviceInfo.Id);
                ServerContext.Instance.DeviceToBankMap.RegistDeviceToBankId(deviceInfo.Id, 1, bankId);
                ServerContext.Instance.DeviceContainerWithRegisted.Add(deviceInfo);
                bank.DeviceInfo = deviceInfo;

                ServerContext.Instance.BankDbContainer.InitBank(bank);
            }
        }

        private static void InitTestData(IContainer container)
        {
            var bankId1 = Guid.Parse("00000001-0000-0000-0000-100000000001");
            var bankId2 = Guid.Parse("00000001-0000-0000-0000-100000000002");

            var bank1 = new Bank
            {
                Id = bankId1,
                Name = "bank 1",
                AlarmSummary = new AlarmSummary(),
                BankInfo = new BankInfo
                {
                    BatteryVoltage = 2.0,
                    Capacity = 100.0
                },
                AlarmStandards = CreateDefaultAlarmStandard(),
                CellStatistic = new CellStatistic(),
            };

            var bank2 = new Bank
            {
                Id = bankId2,
                Name = "bank 2",
                AlarmSummary = new AlarmSummary(),
                BankInfo = new BankInfo
                {
                    BatteryVoltage = 12.0,
                    Capacity = 200.0
                },
                AlarmStandards = CreateDefaultAlarmStandard(),
                CellStatistic = new CellStatistic(),
            };
            
            // Both banks get 192 cells, matching NumOfCells in CreateDeviceInfo.
            AddCell(bank1, 192);
            AddCell(bank2, 192);

            var bankContainer = ServerContext.Instance.BankDbContainer;
            bankContainer.InitBank(bank1);
            bankContainer.InitBank(bank2);

            var linkInfo = "127.0.0.1";
            var linkInfo2 = "192.168.0.222";
            var deviceInfo1 = CreateDeviceInfo(Guid.Parse("00000002-0127-0000-0001-000000000000"), linkInfo);
            var deviceInfo2 = CreateDeviceInfo(Guid.Parse("00000002-0127-0000-0002-000000000000"), linkInfo2);

            var keyDeviceIdMap = ServerContext.Instance.KeyDeviceIdMap;
            keyDeviceIdMap.TryAdd(deviceInfo1.LinkInfo, deviceInfo1.Id);
            keyDeviceIdMap.TryAdd(deviceInfo2.LinkInfo, deviceInfo2.Id);

            var deviceToBankMap = ServerContext.Instance.DeviceToBankMap;
            deviceToBankMap.RegistDeviceToBankId(deviceInfo1.Id, 1, bankId1);
            deviceToBankMap.RegistDeviceToBankId(deviceInfo2.Id, 1, bankId2);

            var deviceContainer = ServerContext.Instance.DeviceContainerWithRegisted;
            deviceContainer.Add(deviceInfo1);
            deviceContainer.Add(deviceInfo2);

            bank1.DeviceInfo = deviceInfo1;
            bank2.DeviceInfo = deviceInfo2;
        }

        /// <summary>
        /// Defaults are a CMU in state On and Offline monitoring, with 48 units, 192 cells and a
        /// period of 1; callers override what they need.
        /// </summary>
        private static DeviceInfo CreateDeviceInfo(Guid deviceId, string linkInfo)
        {
            return new DeviceInfo
            {
                Id = deviceId,
                LinkInfo = linkInfo,
                DeviceType = DeviceType.CMU,
                DeviceState = DeviceState.On,
                NumOfUnit = 48,
                NumOfCells = 192,
                Period = 1,
                MonitorState = MonitorState.Offline
            };
        }

        private static void AddCell(Bank bank, int numOfCell)
        {
            var cellList = new List<Cell>();
            var now = DateTime.Now;
            // Cell numbers run from 1 to numOfCell, and values are derived from the number: cell 3
            // has voltage 3.01, resistance 0.003 and temperature 20.3.
            for (var i = 1; i <= numOfCell; i++)
            {
                var cell = new Cell
                {
                    CellNo = i,
                    Voltage = new Voltage { Value = i + 0.01f, State = HighLowState.NORMAL, Time = now },
                    Resistance = new Resistance { Value = i / 1000f, State = State.NORMAL, Time = now },
                    Temperature = new Temperature { Value = 20 + i / 10f, State = HighLowState.NORMAL, Time = now },
                    KeyTime = now,
                    UpdateTime = now
                };

                cellList.Add(cell);
            }

            bank.CellList = cellList;
            // NumOfCells is taken from the list actually built, so the two never disagree.
            bank.NumOfCells = cellList.Count;
        }

        /// <summary>
        /// Every section shares one timestamp, except CellVoltage, which sets no Time and no
        /// IsEnable and keeps their defaults.
        /// </summary>
        private static AlarmStandards CreateDefaultAlarmStandard()
        {
            var alarmTime = DateTime.Now;
            return new AlarmStandards
            {
                DcVoltage = new HighLowAlarmStandard
                {
                    IsEnable = true,
                    HighOverLimit = 2.50,
                    HighWarningLimit = 2.10f,
                    LowWarningLimit = 1.60f,
                    LowOverLimit = 1.40f,
                    Time = alarmTime
                },
                DcCurrent = new HighLowAlarmStandard
                {
                    IsEnable = true,
                    HighOverLimit = 2.50,
                    HighWarningLimit = 2.10f,
                    LowWarningLimit = 1.60f,
                    LowOverLimit = 1.40f,
                    Time = alarmTime
                },
                Charge = new DetectStandard
                {
                    Detect = 100.200f,
                    Release = 20.20f,
                    Time = alarmTime
                },
                Discharge = new DetectStandard
                {
                    Detect = -100.200f,
                    Release = -5.50f,
                    Time = alarmTime
                },
                CellVoltage = new HighLowAlarmStandard
                {
                    HighOverLimit = 4.50,
                    HighWarningLimit = 4.40f,
                    LowWarningLimit = 2.00f,
                    LowOverLimit = 1.80f
                }
            };
        }
    }
}
