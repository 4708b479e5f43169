/*
 * Sets up OpenTelemetry tracing with OTLP export over gRPC, controlled by two app settings flags.
 * Configure resolves a base path, reads the flags and the product name, and builds up to two
 * tracer providers. The debug provider sends to a configured endpoint, and the telemetry provider
 * sends to a fixed endpoint. Any exception during setup is swallowed, so a failure leaves tracing
 * partly or wholly unset without stopping the caller.
 */
using static OBRIVIA.Config;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System;
using System.IO;

namespace OBRIVIA.Backend.Configuration
{
    /// <summary>
    /// OpenTelemetry configuration.
    /// </summary>
    public static class TelemetryConfigurator
    {
        /// <summary>
        /// Configure Telemetry exporters.
        /// </summary>
        public static void Configure(ICurrent current)
        {
            try
            {
                string path;
                // Prefers the bin subfolder under the application root when it exists, and
                // otherwise uses the root.
                if (Directory.Exists(Path.Combine(current.MapBackPath("~"), "bin"))) 
                {
                    path = current.MapBackPath(@"~\bin\");
                }
                else 
                {
                    path = current.MapBackPath(@"~");
                }
                current.lCheckValue(path);

                // A missing setting counts as false. A value that is not a boolean makes Convert
                // throw, and the catch then skips all later setup.
                bool debugEnabled = Convert.ToBoolean(AppSettings["TelemetryDebugEnabled"]?.Value ?? "false");
                bool telemetryEnabled = Convert.ToBoolean(AppSettings["TelemetryEnabled"]?.Value ?? "false");
                string product = current.LGetCurrentProduct();
                string sourceName;
                string endPoint;
                if (debugEnabled)
                {
                    // Debug export also needs a non-empty exporter endpoint, or no debug provider
                    // is built.
                    if (!string.IsNullOrEmpty(AppSettings["TelemetryDebugExporter"]?.Value))
                    {
                        // The suffix keeps the two sources apart, for example product "X" gives
                        // "X-debug" and "X-telemetry".
                        sourceName = product + "-debug";
                        endPoint = AppSettings["TelemetryDebugExporter"].Value;
                        AddTelemetry(sourceName, endPoint);
                    }
                }

                if (telemetryEnabled)
                {
                    sourceName = product + "-telemetry";
                    endPoint = "http://telemetry.example:4317";
                    AddTelemetry(sourceName, endPoint);
                }

            }
            catch (Exception)
            {
            }
        }

        private static void AddTelemetry(string sourceName, string endPoint)
        {
            // The source name serves as both the traced source and the service name, and every
            // trace is sampled.
            Sdk.CreateTracerProviderBuilder()
               .AddSource(sourceName)
               .SetResourceBuilder(
                  ResourceBuilder.CreateDefault()
                     .AddService(sourceName))
               .SetSampler(new AlwaysOnSampler())
               .AddOtlpExporter(opt =>
               {
                   opt.Endpoint = new Uri(endPoint);
                   opt.Protocol = OtlpExportProtocol.Grpc;
               })
               .Build();
        }

    }
}
