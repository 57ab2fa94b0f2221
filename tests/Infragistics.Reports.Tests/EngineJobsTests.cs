using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.Common;
using System.IO;
using System.Linq;
using Infragistics.Reports;
using Infragistics.Reports.Engine;
using Infragistics.Reports.Engine.Data;
using Infragistics.Reports.Instance;
using NUnit.Framework;

namespace Infragistics.Reports.Tests
{
    public class DataJobTests
    {
        const string Provider = "Mono.Data.Sqlite"; // Mono's own ADO.NET provider, registered in machine.config
        string file, connectionString;

        [SetUp]
        public void CreateDatabase()
        {
            file = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N") + ".db");
            connectionString = "Data Source=" + file;
            QueryHelper.Run<int>(Provider, connectionString, connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "create table cell (id integer, volt real); insert into cell values (1, 2.1), (2, 3.3), (3, 3.9);";
                    return command.ExecuteNonQuery();
                }
            });
        }

        [TearDown]
        public void DeleteDatabase()
        {
            File.Delete(file);
        }

        SqlDataSource Source(string query, params string[] nameValue)
        {
            var source = new SqlDataSource { Name = "cells", DataProvider = Provider, ConnectionString = connectionString };
            source.Query.CommandText = query;
            for (int i = 0; i < nameValue.Length; i += 2)
                source.Parameters.Add(new DataSourceParameter { Name = nameValue[i], Value = nameValue[i + 1] });
            return source;
        }

        [Test]
        public void SqlDataSourceReturnsTheRowsOfAParameterisedQuery()
        {
            var provider = ReportDataProviderFactory.CreateReportDataProvider(
                Source("select id, volt from cell where volt >= @min order by id", "min", "= Parameters.MinVolt"),
                new Dictionary<string, object> { { "MinVolt", 3.0 } }, null);

            var rows = provider.Execute().Cast<IDictionary<string, object>>().ToList();

            Assert.AreEqual(new long[] { 2, 3 }, rows.Select(r => Convert.ToInt64(r["id"])).ToArray());
            Assert.AreEqual(new[] { "id", "volt" }, provider.ItemInfo.Fields.Select(f => f.Key).ToArray());
            Assert.AreEqual(new[] { "min" }, provider.ParameterNamesInQuery.ToArray());
        }

        [Test]
        public void QueryParameterWithoutABoundReportParameterIsReported()
        {
            // A literal value and a report parameter that was not supplied both leave @min unbound.
            foreach (var value in new[] { "3", "=Parameters.Other" })
            {
                var provider = ReportDataProviderFactory.CreateReportDataProvider(
                    Source("select id from cell where volt >= @min", "min", value),
                    new Dictionary<string, object> { { "MinVolt", 3.0 } }, null);

                var error = Assert.Throws<InternalEngineException>(() => provider.Execute());
                StringAssert.Contains("'min'", error.Message);
                StringAssert.Contains("'cells'", error.Message);
            }
        }

        [Test]
        public void PreviewBindsParametersToNullAndMissingConnectionIsReported()
        {
            var provider = ReportDataProviderFactory.CreateReportDataProvider(
                Source("select id from cell where volt >= @min or @min is null order by id"), new Dictionary<string, object>(), null);
            Assert.AreEqual(3, provider.Execute(10).Cast<object>().Count());

            var noConnection = Source("select 1");
            noConnection.ConnectionString = null;
            var error = Assert.Throws<InternalEngineException>(() =>
                ReportDataProviderFactory.CreateReportDataProvider(noConnection, new Dictionary<string, object>(), null).Execute(10));
            StringAssert.Contains("'cells'", error.Message);
        }

        [Test]
        public void CustomConnectionFromTheHostIsUsed()
        {
            var host = new ConnectionProvider(() =>
            {
                var connection = DbProviderFactories.GetFactory(Provider).CreateConnection();
                connection.ConnectionString = connectionString;
                return connection;
            });
            var source = Source("select count(*) as n from cell");
            source.ConnectionString = "Data Source=/nonexistent/dir/none.db";

            var rows = ReportDataProviderFactory.CreateReportDataProvider(source, new Dictionary<string, object> { { "Site", "A" } }, host)
                .Execute().Cast<IDictionary<string, object>>().ToList();

            Assert.AreEqual(3L, Convert.ToInt64(rows.Single()["n"]));
            Assert.AreEqual("cells", host.Name);
            Assert.AreEqual("A", host.Parameters["Site"].Value);
        }

        class ConnectionProvider : IReportDbConnectionProvider
        {
            readonly Func<DbConnection> create;
            public string Name;
            public IDictionary<string, ParameterValue> Parameters;

            public ConnectionProvider(Func<DbConnection> create) { this.create = create; }

            public DbConnection GetConnection(string name, IDictionary<string, ParameterValue> parameters)
            {
                Name = name;
                Parameters = parameters;
                return create();
            }
        }
    }

    public class DiscoveryAndCancellationTests
    {
        static ServiceModelManager Engine(ServiceModelConfiguration configuration, IReportStorage storage)
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ControlModelManager).Assembly), new AssemblyCatalog(typeof(IEngineService).Assembly));
            var services = new ServiceModelManager(catalog);
            services.Register<IReportModel>(new ReportModel(new Report()));
            services.Register<IServiceModelConfiguration>(configuration);
            services.Register(storage);
            return services;
        }

        [Test]
        public void ControlModelFindsTheFactoriesDeclaredForSectionsAndLabels()
        {
            using (var services = Engine(new ServiceModelConfiguration(), new ReportStorage()))
            {
                var model = services.GetService<IControlModelManager, IReportInstanceModelBuilder>();
                var section = new Reports.Section();
                var label = new Reports.Label();

                Assert.IsInstanceOf<SectionProcessor>(model.GetProcessor(section));
                Assert.IsInstanceOf<SectionValidator>(model.GetValidator(section));
                Assert.IsInstanceOf<SectionMeasurer>(model.GetMeasurer(new Instance.Section(section)));
                Assert.IsInstanceOf<SectionPaginator>(model.GetPaginator(new Instance.Section(section)));
                Assert.IsInstanceOf<LabelProcessor>(model.GetProcessor(label));
                Assert.IsInstanceOf<LabelMeasurer>(model.GetMeasurer(new Instance.Label(label)));
            }
        }

        [Test]
        public void TypesWithoutAFactoryGetTheDefaultsButNoProcessor()
        {
            using (var services = Engine(new ServiceModelConfiguration(), new ReportStorage()))
            {
                var model = services.GetService<IControlModelManager, IReportInstanceModelBuilder>();
                var label = new Reports.Label();

                Assert.AreEqual(typeof(DefaultControlValidator), model.GetValidator(label).GetType());
                Assert.AreEqual(typeof(DefaultControlPaginator), model.GetPaginator(new Instance.Label(label)).GetType());
                CollectionAssert.IsEmpty(model.GetValidator(new Reports.Section()).Validate());
                // No table processor is declared, so a table definition cannot be processed.
                Assert.Throws<InvalidOperationException>(() => model.GetProcessor(new Reports.Table()));
            }
        }

        [Test]
        public void CancelationStatusKeepsTheFlagInStorageOnlyOnAServer()
        {
            var storage = new ReportStorage();
            using (var local = Engine(new ServiceModelConfiguration(), storage))
            using (var server = Engine(new ServiceModelConfiguration { IsServerProcessing = true }, storage))
            using (var otherServer = Engine(new ServiceModelConfiguration { IsServerProcessing = true }, storage))
            {
                var localStatus = local.GetService<ICancellationManager, IReportInstanceModelBuilder>();
                localStatus.Cancel();
                Assert.IsTrue(localStatus.IsCanceled);
                Assert.IsFalse(storage.IsTurnedOn("CANCELED"));

                var model = server.GetService<IControlModelManager, IReportInstanceModelBuilder>();
                Assert.IsFalse(model.IsCanceled);
                model.Cancel();
                Assert.IsTrue(storage.IsTurnedOn("CANCELED"));
                Assert.IsTrue(otherServer.GetService<ICancellationManager, IReportInstanceModelBuilder>().IsCanceled);
            }

            // Built over a storage alone, the status shares its flag through that storage.
            var shared = new ReportStorage();
            new CancelationStatus(shared).Cancel();
            Assert.IsTrue(new CancelationStatus(shared).IsCanceled);
        }

        [Test]
        public void ExportCancelationProvidersSetAndClearTheirFlag()
        {
            var storage = new ReportStorage();
            ICancelationProvider stored = new ReportStorageExportCancelationProvider(storage);
            ICancelationProvider local = new LocalCancelationProvider();

            stored.Canceled = true;
            local.Canceled = true;
            Assert.IsTrue(storage.IsTurnedOn("EXPORTCANCELED"));
            Assert.IsTrue(((ICancelationProvider)new ReportStorageExportCancelationProvider(storage)).Canceled);
            Assert.IsTrue(local.Canceled);

            stored.Canceled = false;
            Assert.IsFalse(stored.Canceled);
        }
    }
}
