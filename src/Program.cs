/*
 * Configures and starts the web host. On first run it creates a conf folder holding a default
 * appsettings.json, then loads that file and environment variables into configuration. It
 * registers identity storage, a cookie scheme and a JWT bearer scheme, CORS, data protection,
 * Swagger, JSON options and application services. The bearer signing key is read through a
 * temporary provider before the host is built. Once built, an inline middleware restricts the Web
 * API and token routes, the standard pipeline is ordered, and the Quartz jobs start unless
 * DisableCronJobs is "true".
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using OBRIVIA.Backend.Configuration;
using OBRIVIA.Backend.Filters;
using OBRIVIA.Backend.Implementations;
using OBRIVIA.Backend.Interfaces;
using OBRIVIA.Backend.Middlewares;
using OBRIVIA.Backend.Services;
using OBRIVIA.Backend.Services.Maintenance;
using OBRIVIA.Context;
using OBRIVIA.Data;
using OBRIVIA.Identity;
using OBRIVIA.Interfaces.Embedded;
using OBRIVIA.Models.Identity;
using OBRIVIA.QuartzSheduler;
using OBRIVIA.SignalR;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using obriviaControllers.Identity;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Scalar.AspNetCore;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace OBRIVIA.Backend
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Paths are relative to the current working directory, so the conf folder moves with
            // wherever the process is started from.
            if (!Directory.Exists("./conf")) Directory.CreateDirectory("conf");

            // Seeding a default file is needed because the JSON source below is added with
            // optional set to false and would throw at startup if the file were missing.
            if (!File.Exists("./conf/appsettings.json"))
            {
                var tw = File.CreateText("./conf/appsettings.json");
                tw.WriteLine("{\n  \"Kestrel\": {\n    \"Endpoints\": {\n      \"Http\": {\n        \"Url\": \"http://localhost:7110\"\n      }\n    }\n  },\n  \"ProjectName\": \"RENAME\",\n  \"Logging\": {\n    \"LogLevel\": {\n      \"Default\": \"Information\",\n      \"Microsoft.AspNetCore\": \"Warning\"\n    }\n  },\n  \"ConnectionStrings\": {\n    \"ConfConnectionString\": \"\",\n    \"DataConnectionString\": \"\"\n  },\n  \"MailSettings\": {\n    \"From\": \"\",\n    \"Host\": \"\",\n    \"Port\": 25,\n    \"Ssl\": false,\n    \"UserName\": \"\",\n    \"Password\": \"\",\n    \"Configured\": false\n  },\n  \"DatabaseNuget\": {\n    \"PackageId\": \"Obrivia.Conf\",\n    \"NugetUrl\": \"https://nuget.packages.example/v3/index.json\",\n    \"PreReleaseVersions\": false\n  },\n  \"DisableCronJobs\": false,\n  \"FrontendEndpoint\": \"http://localhost:7111\",\n  \"AllowedHosts\": \"*\",\n  \"WebApiOrigins\": \"*\"\n}");
                tw.Close();
            }

            var builder = WebApplication.CreateBuilder(args);
            // Environment variables are added after the JSON file, so a variable with the same key
            // overrides the file value; reloadOnChange picks up later edits to the file.
            builder.Configuration.SetBasePath(Path.Combine(Directory.GetCurrentDirectory(), "conf")).AddJsonFile("appsettings.json", optional: false, reloadOnChange: true).AddEnvironmentVariables();
            builder.Services.ConfigureDevExpress(builder.Configuration);
            var kestrelUrl = builder.Configuration.GetSection("Kestrel:Endpoints:Http:Url").Value;
            builder.WebHost.ConfigureKestrel(options =>
            {
                if (!string.IsNullOrEmpty(kestrelUrl))
                {
                    var uri = new Uri(kestrelUrl.Replace("://*", "://localhost").Replace("://+", "://localhost"));
                    options.Configure();
                    options.ListenAnyIP(uri.Port);
                }
            });
            // Identity tables use the ConfConnectionString through the PostgreSQL provider.
            builder.Services.AddDbContext<AppIdentityDbContext>(options => options.UseNpgsql(builder.Configuration.GetConnectionString("ConfConnectionString")));
            // The custom sign-in and user managers replace the default Identity ones for
            // ApplicationUser.
            builder.Services.AddIdentity<ApplicationUser, IdentityRole>()
                .AddEntityFrameworkStores<AppIdentityDbContext>()
                .AddDefaultTokenProviders()
                .AddSignInManager<ApplicationSignInManager<ApplicationUser>>()
                .AddUserManager<ApplicationUserManager<ApplicationUser>>();
            builder.Services.AddSingleton<IConfigureOptions<IdentityOptions>, OBRIVIA.Backend.Implementations.CustomIdentityOptions>();
            builder.Services.AddScoped<ISignInPolicy, ApplicationSignInPolicy>();
            // New password hashes are produced in the Identity V2 format.
            builder.Services.Configure<PasswordHasherOptions>(options => { options.CompatibilityMode = PasswordHasherCompatibilityMode.IdentityV2; });
            var MyAllowSpecificOrigins = "_myAllowSpecificOrigins";
            var frontendEndpoint = builder.Configuration.GetSection("FrontendEndpoint").Value?.ToString();
            // When the WebApiOrigins key is missing, Util.UpdateJson is called with "*" as its
            // value.
            var exists = builder.Configuration.GetSection("WebApiOrigins").Exists();
            if (!exists) Util.UpdateJson("WebApiOrigins", "*");

            builder.Services.AddCors(options =>
            {
                // Neither policy is registered as the default, so the parameterless UseCors in the
                // pipeline applies them only to endpoints that name them.
                options.AddPolicy(name: MyAllowSpecificOrigins,
                                      policy =>
                                      {
                                          // AllowCredentials allows cookies on cross-origin calls
                                          // from the configured frontend origin.
                                          policy.WithOrigins(frontendEndpoint).AllowCredentials().AllowAnyHeader().AllowAnyMethod();
                                      });

                options.AddPolicy("WebApiPolicy",
                        policy =>
                        {
                            // The Web API policy sends no credentials; a value of "*" is treated
                            // by the CORS builder as any origin.
                            policy.WithOrigins(builder.Configuration.GetSection("WebApiOrigins").Value?.ToString())
                                .AllowAnyMethod().AllowAnyHeader();
                        });
            });


            // Callers that create the "GenericClient" client get a 30-second timeout, a handler
            // that accepts a server certificate only when the TLS check reports no policy errors,
            // and no shared cookie container.
            builder.Services.AddHttpClient("GenericClient", client =>
            {
                client.Timeout = TimeSpan.FromSeconds(30);
            })
            .ConfigurePrimaryHttpMessageHandler(() =>
            {
                return new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; },
                    UseCookies = false
                };
            });
            // The global filter makes every controller action require an authenticated user unless
            // the action opts out with AllowAnonymous.
            builder.Services.AddControllers(config =>
            {
                var policy = new AuthorizationPolicyBuilder()
                    .RequireAuthenticatedUser()
                    .Build();
                config.Filters.Add(new AuthorizeFilter(policy));
            }).AddJsonOptions(options =>
            {
                // A null naming policy keeps property names as declared in C#, while
                // case-insensitive matching still binds request bodies whatever their casing.
                options.JsonSerializerOptions.PropertyNamingPolicy = null;
                options.JsonSerializerOptions.Converters.Add(new CustomJsonConverter());
                options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
            });

            // Keys are kept for a year and stored through CustomXmlRepository; the shared
            // application name lets apps that use the same name and key store decrypt each other's
            // cookies.
            builder.Services.AddDataProtection().SetDefaultKeyLifetime(TimeSpan.FromDays(365)).AddKeyManagementOptions(options =>
            {
                options.XmlRepository = new CustomXmlRepository(builder.Services);
            }).SetApplicationName("SharedCookieApp");


            builder.Services.AddSingleton<JwtSecretManager>();
            var secretKey = "";

            // The bearer options below need the key now, so a temporary provider resolves the
            // manager here and is disposed at the end of the block.
            using (var provider = builder.Services.BuildServiceProvider())
            using (var serviceScope = provider.CreateScope())
            {
                var secretManager = serviceScope.ServiceProvider.GetRequiredService<JwtSecretManager>();
                secretKey = secretManager.GetOrGenerateSecretKey();
            }

            // The stored secret must be Base64 text; otherwise FromBase64String throws and startup
            // stops.
            var keyBytes = Convert.FromBase64String(secretKey);
            var signingKey = new SymmetricSecurityKey(keyBytes)
            {
                KeyId = "hs-2025-09"
            };

            builder.Services.AddOpenApi();
            // "Cookies" is the default scheme, so the bearer scheme authenticates only where an
            // endpoint or policy asks for it by name.
            builder.Services
                .AddAuthentication("Cookies")
                .AddCookie("Cookies", options =>
                {
                    options.Cookie.Name = ".AspNet.SharedCookie";
                    options.Cookie.HttpOnly = true;
                    // The cookie is sent only over HTTPS, and Lax keeps it on top-level cross-site
                    // navigations but off cross-site subrequests.
                    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                    options.Cookie.SameSite = SameSiteMode.Lax;
                })
                .AddJwtBearer("Bearer", config =>
                {
                    config.RequireHttpsMetadata = false;
                    config.SaveToken = true;
                    // Only the signature and lifetime are checked; with zero clock skew a token
                    // fails exactly at its expiry, and a token without an expiry is rejected.
                    config.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = signingKey,
                        ValidateIssuer = false,
                        ValidateAudience = false,
                        ClockSkew = TimeSpan.Zero,
                        RequireExpirationTime = true,
                        ValidateLifetime = true
                    };
                    config.Events = new JwtBearerEvents
                    {
                        OnChallenge = async context =>
                        {
                            // Headers cannot be changed after the body has started, so the JSON
                            // error is written only when nothing has been sent yet.
                            if (!context.Response.HasStarted)
                            {
                                context.Response.StatusCode = 401;
                                context.Response.ContentType = "application/json";
                                var response = new
                                {
                                    error = "Unauthorized access. Please provide a valid token.",
                                    details = context.Error
                                };
                                await context.Response.WriteAsJsonAsync(response);
                            }
                            // HandleResponse suppresses the default challenge, so the framework
                            // does not write its own 401 response after the custom one.
                            context.HandleResponse();
                        },
                    };
                });
            builder.Services.AddAuthorization();

            builder.Services.Configure<IdentityOptions>(options => { options.User.RequireUniqueEmail = true; });

            builder.Services.AddHttpContextAccessor();
            // Identity's application cookie gets the same name as the "Cookies" scheme and lasts
            // 30 days; OnValidatePrincipal rejects cookies whose security stamp no longer matches
            // the user's.
            builder.Services.ConfigureApplicationCookie(options => {
                options.Cookie.Name = ".AspNet.SharedCookie";
                options.ExpireTimeSpan = TimeSpan.FromDays(30);
                options.Events = new CookieAuthenticationEvents
                {
                    OnValidatePrincipal = SecurityStampValidator.ValidatePrincipalAsync
                };
            });
            builder.Services.AddEndpointsApiExplorer();

            builder.Services.AddSwaggerGen(options =>
            {
                options.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "Obrivia Backend Controllers",
                    Version = "v1",
                });
                // Full type names keep schema ids distinct when two models share a class name in
                // different namespaces.
                options.CustomSchemaIds(type => type.FullName);
                // Configuració del Security Definition (Bearer)
                options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = "JWT authorization header using the Bearer scheme. Example: \"Authorization: Bearer {token}\"",
                    Name = "JwtAuthorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.ApiKey,
                    Scheme = "bearer"
                });

                // Configuració dels requisits de seguretat (Security Requirements)
                options.AddSecurityRequirement(new OpenApiSecurityRequirement
                        {
                            {
                                new OpenApiSecurityScheme
                                {
                                    // The reference ties the requirement to the "Bearer"
                                    // definition, so Swagger UI sends the entered value in the
                                    // JwtAuthorization header on every operation.
                                    Reference = new OpenApiReference
                                    {
                                        Type = ReferenceType.SecurityScheme,
                                        Id = "Bearer"
                                    }
                                },
                                new string[] {} // Ámbitos (no tenim en aquest context)
                            }
                        });
            });

            // The claims factory and claim service are scoped, so each request gets its own
            // instance together with the scoped Identity stores.
            builder.Services.AddScoped<IUserClaimsPrincipalFactory<ApplicationUser>, ApplicationClaimsFactory>();
            builder.Services.AddScoped<ITokenClaimsService, IdentityTokenClaimService>();
            builder.Services.AddScoped<CustomAuthorizeFilter>();
            builder.Services.AddScoped<IWebHook, OBRIVIA.Frontend.Services.WebHooks.WebHook>();
            builder.Services.AddSingleton<IApplication, Application>();
            builder.Services.AddSingleton<ICurrent, Current>();
            builder.Services.AddSingleton<IApplicationInfoProvider, BackendInfoProvider>();
            // AddMemoryCache below only adds an IMemoryCache when none is registered, so this
            // singleton registration is the one used.
            builder.Services.AddSingleton<IMemoryCache, MemoryCache>();
            builder.Services.AddSingleton<OBRIVIA.Interfaces.Embedded.IEmbedded, Embedded>();
            builder.Services.AddSingleton<IGlobalVars, GlobalVars>();
            builder.Services.AddSingleton<OBRIVIA.SignalR.Events>();
            builder.Services.AddSingleton<IMailClient, OBRIVIA.Backend.Implementations.MailClient>();
            builder.Services.AddSingleton<ITokenValidationService, TokenValidationService>();
            builder.Services.AddSingleton<Maintenance>();
            // The hosted service starts with the host, before the first request is handled.
            builder.Services.AddHostedService<TokenCacheLoaderService>();
            builder.Services.AddMemoryCache();
            builder.Services.AddResponseCompression(options =>
            {
                options.EnableForHttps = true;
            });


            // Every service registration must come before Build; the collection is read-only
            // afterwards.
            var app = builder.Build();
            // The root provider is handed to ServiceProvider.Initialize before any middleware or
            // request runs.
            ServiceProvider.Initialize(app.Services);
            // Registered first, this check runs ahead of Swagger, token validation, routing and
            // authentication, so blocked requests never reach them.
            app.Use(async (context, next) =>
            {
                var restrictedRoutes = new[] { "/webapi", "/token", "/refresh_token" };
                // StartsWithSegments matches whole path segments, case-insensitively: "/Token" and
                // "/webapi/orders" match, "/tokenize" does not.
                var isRestrictedRoute = restrictedRoutes.Any(route => context.Request.Path.StartsWithSegments(route, StringComparison.OrdinalIgnoreCase));
                if (isRestrictedRoute)
                {
                    // The WebAPI_Enabled setting is read from Config.AppSettings on every request,
                    // so a change there takes effect without a restart.
                    var webApiEnabled = Convert.ToBoolean(Config.AppSettings["WebAPI_Enabled"].Value);
                    if (!webApiEnabled)
                    {
                        context.Response.StatusCode = 403;
                        await context.Response.WriteAsync("WebApi is currently disabled.");
                        return;
                    }

                    // WebAPI_Origins is a separate setting from the WebApiOrigins key used by the
                    // CORS policy, and it is compared as one exact, case-sensitive string, not as
                    // a list.
                    var webApiOrigins = Config.AppSettings["WebAPI_Origins"].Value.ToString();
                    if (webApiOrigins != "*")
                    {
                        string originHeader = context.Request.Headers["Origin"].ToString();
                        // Without an Origin header, as with most non-browser clients, the caller's
                        // remote IP text is compared instead, so the setting can name a single
                        // client address.
                        if (originHeader == "")
                        {
                            originHeader = context.Connection.RemoteIpAddress.ToString();
                        }
                        if (originHeader != null && originHeader != webApiOrigins)
                        {
                            context.Response.StatusCode = 403;
                            await context.Response.WriteAsync("Origin not allowed.");
                            return;
                        }
                    }
                }
                await next();
            });
            // The OpenAPI document and the Scalar reference are mapped only in the Development
            // environment.
            if (app.Environment.IsDevelopment())
            {
                app.MapOpenApi("/openapi/{documentName}.json");
                app.MapScalarApiReference(options => options.WithHttpBasicAuthentication(basic =>
                               {
                                   basic.Username = "admin";
                                   basic.Password = null;
                               }).WithHttpBearerAuthentication(bearer => { bearer.Token = null; }).WithOpenApiRoutePattern("/openapi/{documentName}.json")
                               );
            }

            // Log startup and configuration telemetry
            var current = app.Services.GetRequiredService<ICurrent>();
            // Telemetry setup and the frontend connection check run once at startup, before the
            // host starts accepting requests.
            TelemetryConfigurator.Configure(current);
            current.ValidateFrontendConnection();

            // Swagger is served in every environment under /swagger; the relative endpoint path
            // resolves from the UI page to the v1 JSON document.
            app.UseSwagger();
            app.UseSwaggerUI(options =>
            {
                options.SwaggerEndpoint("../swagger/v1/swagger.json", "Obrivia Backend");
                options.OAuthUsername("admin");
                options.DocExpansion(DocExpansion.None);
                options.RoutePrefix = "swagger";
                options.EnableFilter();
            });
            // Token validation runs before routing and authentication, so it sees each request
            // before an endpoint is chosen or the user is set.
            app.UseMiddleware<TokenValidationMiddleware>();
            app.UseResponseCompression();
            app.UseRouting();
            // CORS sits between routing and authentication so endpoint CORS metadata is known and
            // preflight requests are answered before authentication runs.
            app.UseCors();
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();

            // A missing DisableCronJobs key leaves status empty, so the jobs start; only "true" in
            // any casing, such as "True", disables them, while "yes" does not.
            bool cronJobsExists = builder.Configuration.GetSection("DisableCronJobs").Exists();
            var status = "";
            if (!cronJobsExists) { Util.UpdateJson("DisableCronJobs", "false"); }
            else { status = builder.Configuration.GetSection("DisableCronJobs").Value?.ToString(); }

            if (string.IsNullOrEmpty(status) || status.ToLower() != "true")
            {
                // The configuration data manager is passed to JobScheduler.Start and closed once
                // Start returns.
                var conf = new OBRIVIA.Data.DataManager("ConfConnectionString", false);
                JobScheduler.Start(conf);
                conf.Close();
            }

            // Run blocks until the host shuts down, so nothing after it executes while the app is
            // serving.
            app.Run();
        }
    }
}
