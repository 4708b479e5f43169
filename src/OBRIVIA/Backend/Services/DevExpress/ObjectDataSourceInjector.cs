/*
 * Walks the unique data sources of a report and replaces each ObjectDataSource whose DataSource is
 * a Type with an instance of that type resolved from the service provider.
 */
using System;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.Native.Data;
using DevExpress.XtraReports.UI;
using Microsoft.Extensions.DependencyInjection;

namespace OBRIVIA.Backend.Services.DevExpress
{
    public class ObjectDataSourceInjector : IObjectDataSourceInjector
    {
        public ObjectDataSourceInjector(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider ?? throw new ArgumentNullException("serviceProvider");
        }

        private IServiceProvider ServiceProvider { get; }

        public void Process(XtraReport report)
        {
            UniqueDataSourceEnumerator dsEnumerator = new UniqueDataSourceEnumerator();

            foreach (object instance in dsEnumerator.EnumerateDataSources(report, true))
            {
                if (instance is ObjectDataSource odInstance)
                {
                    if (odInstance.DataSource is Type data_type)
                    {
                        // GetRequiredService throws for an unregistered type, so each such type
                        // must be registered; sources that already hold an instance are left
                        // alone.
                        odInstance.DataSource = this.ServiceProvider.GetRequiredService(data_type);
                    }
                }
            }
        }
    }
}
