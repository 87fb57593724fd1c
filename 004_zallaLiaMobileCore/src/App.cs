/*
 * Fills the MvvmCross container in one pass, choosing a lifetime for each entry.
 * LazyConstructAndRegisterSingleton builds one shared instance on first resolve, while
 * RegisterType builds a new one on each resolve. Two objects are built immediately: the domain
 * event dispatcher and the DataContext. The DataContext is built through the container, so its
 * dependencies must be registered above it. The start view model is set last, and the view model
 * locator is also built by the container from these registrations.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Converters;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Data.Migration;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Resolvers;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.DomainEvents;
using zallaLia.Mobile.Core.DomainEvents.Handlers;
using zallaLia.Mobile.Core.DomainEvents.User;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Mappers;
using zallaLia.Mobile.Core.Network;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Network.Uploading;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Threading;
using zallaLia.Mobile.Core.Throttling;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Migration.Migrations;
using zallaLia.Mobile.Migration.Services;

namespace zallaLia.Mobile.Core
{
    /// <summary>
    /// Registers the core's services and starts on the system database upgrade. The platform
    /// (error handler, thumbnails, storage paths, loggers, idle timer, plugins, its own domain event handlers) is the Setup's.
    /// </summary>
    public class App : MvxApplication
    {
        public static string Version { get; set; }

        public override void Initialize()
        {
            // Kept in a static so other code can read the running assembly's version string
            // without resolving anything from the container.
            Version = typeof(App).Assembly.GetName().Version.ToString();

            // Databases: connection factory, events, migrations, managers
            Mvx.LazyConstructAndRegisterSingleton<IDomeSqliteConnectionFactory, DomeSqliteConnectionFactory>();
            // Created now from an instance rather than lazily. Handlers are built through
            // Mvx.IocConstruct, so each handler's constructor parameters must be resolvable from
            // the container. The two user handlers are registered unconditionally. Platform
            // handlers are added only when the platform has registered its own registrar;
            // otherwise the dispatcher knows just these two.
            Mvx.RegisterSingleton<IEventDispatcher>(new DomainEventDispatcher(registration =>
            {
                registration.ConstructHandlersUsing(Mvx.IocConstruct);
                registration.Register<UserLoginHandler, UserLoggedIn>();
                registration.Register<UserLogoutHandler, UserLoggedOut>();
                if (Mvx.CanResolve<IRegisterPlatformDomainEventHandlers>())
                    Mvx.Resolve<IRegisterPlatformDomainEventHandlers>().RegisterAllPlatformDomainEventHandlers(registration);
            }));
            Mvx.LazyConstructAndRegisterSingleton<IMigrationLocator, MigrationLocator>();
            Mvx.LazyConstructAndRegisterSingleton<IMigrateDatabase, SQLiteDatabaseMigrationService>();
            Mvx.LazyConstructAndRegisterSingleton<IZipUtility, ZipUtility>();
            Mvx.LazyConstructAndRegisterSingleton<IBinaryCacheRepository, BinaryCacheRepository>();
            Mvx.LazyConstructAndRegisterSingleton<IConfigurationDatabaseManager, ConfigurationDatabaseManager>();
            Mvx.LazyConstructAndRegisterSingleton<IUserDatabaseManager, UserDatabaseManager>();
            Mvx.LazyConstructAndRegisterSingleton<IOldDatabaseImporter, OldDatabaseImporter>();
            Mvx.LazyConstructAndRegisterSingleton<ISystemMigrationService, SystemMigrationService>();

            // IocConstruct resolves DataContext's constructor parameters at this point, so
            // anything it takes has to be registered above this line. A dependency registered only
            // further down would not be found when it is built.
            var dataContext = Mvx.IocConstruct<DataContext>();
            // One object serves both interfaces, so code resolving ISystemMigrator works on the
            // same DataContext. Init is called only after both registrations exist.
            Mvx.RegisterSingleton<IDataContext>(dataContext);
            Mvx.RegisterSingleton<ISystemMigrator>(dataContext);
            dataContext.Init();

            // Session and configuration
            Mvx.RegisterType<IConfiguration, ConfigurationManager>();
            Mvx.RegisterType<IRoleWriteableService, RoleWriteableService>();
            // The factory runs once, on first resolve, so every consumer shares one session whose
            // app type is already set before anyone reads it.
            Mvx.RegisterSingleton<ISessionContext>(() =>
            {
                var session = Mvx.IocConstruct<SessionContext>();
                session.SetAppType(AppType.zallaLia);
                return session;
            });
            Mvx.LazyConstructAndRegisterSingleton<IAlertDispatcher, MessageDispatcher>();
            Mvx.LazyConstructAndRegisterSingleton<IAppLoggerService, AppLoggerService>();
            // A new queue is built for each resolve, so consumers do not share one background
            // queue.
            Mvx.RegisterType<IThreadQueue, BackgroundThreadQueue>();

            // Caches
            Mvx.LazyConstructAndRegisterSingleton<IRecordCache, RecordCache>();
            // These caches, like the record cache above them, are single shared instances. Data
            // that one service loads into them is what every other consumer sees.
            Mvx.LazyConstructAndRegisterSingleton<IOptionGroupCacheService, OptionGroupCacheService>();
            Mvx.LazyConstructAndRegisterSingleton<IOptionGroupViewModelCacheService, OptionGroupViewModelCacheService>();
            Mvx.LazyConstructAndRegisterSingleton<IFieldsSearchStore, FieldsSearchDataStore>();
            Mvx.LazyConstructAndRegisterSingleton<ICachePreloaded, PreloadedCache>();
            Mvx.LazyConstructAndRegisterSingleton<ISharedDataService, SharedDataService>();

            // Repositories
            Mvx.RegisterType<IRecordRepository, RecordRepository>();
            // Repositories, and the services and network types below, are transient. Each resolve
            // gets a fresh object, so nothing held in one instance is seen through another
            // resolve.
            Mvx.RegisterType<IPlanRepository, PlanRepository>();
            Mvx.RegisterType<IPlanUserRepository, PlanUserRepository>();
            Mvx.RegisterType<IPlanLinkRepository, PlanLinkRepository>();
            Mvx.RegisterType<IWorkflowRepository, WorkflowRepository>();
            Mvx.RegisterType<ILastSyncInfoRepository, LastSyncInfoRepository>();
            Mvx.RegisterType<IUserRecordDefinitionRepository, UserRecordDefinitionRepository>();
            Mvx.RegisterType<IUserRecordRepository, UserRecordRepository>();
            Mvx.RegisterType<IProgressScheduleRepository, ProgressScheduleRepository>();
            // Open generic registration: resolving IDeletingRepository for any entity type builds
            // DeletingRepository for that same type.
            Mvx.RegisterType(typeof(IDeletingRepository<>), typeof(DeletingRepository<>));
            Mvx.RegisterType<IAttachmentRepository, AttachmentRepository>();
            Mvx.RegisterType<IOptionValueResolver, OptionValueResolver>();

            // Services
            Mvx.RegisterType<IRecordCacheQueryService, RecordCacheQueryService>();
            Mvx.RegisterType<IPlanLinkService, PlanLinkService>();
            Mvx.RegisterType<IRecordFileService, RecordFileService>();
            Mvx.RegisterType<IOptionGroupService, OptionGroupService>();
            Mvx.RegisterType<IOptionGroupValueMappingService, OptionGroupValueMappingService>();
            Mvx.RegisterType<IRecordService, RecordService>();
            Mvx.RegisterType<IRecordDefinitionService, RecordDefinitionService>();
            Mvx.RegisterType<IWorkflowMapper, WorkflowMapper>();
            Mvx.RegisterType<IDuplicationService, DuplicationService>();
            Mvx.RegisterType<IWorkflowService, WorkflowService>();
            Mvx.RegisterType<IPlanService, PlanService>();
            Mvx.RegisterType<IDashboardService, DashboardService>();
            Mvx.RegisterType<IProgressScheduleService, ProgressScheduleService>();
            Mvx.RegisterType<ICalendarService, CalendarService>();
            Mvx.RegisterType<ISearchAlgorithm, BasicSearchAlgorithm>();
            Mvx.RegisterType<IFieldSearchService, FieldSearchService>();
            Mvx.RegisterType<IWorkflowValidationService, WorkflowValidationService>();
            Mvx.RegisterType<IUserDatabaseService, UserDatabaseService>();
            Mvx.RegisterType<IErrorMessageBuilder, ErrorMessageBuilder>();
            Mvx.RegisterType<IFileAttachmentSave, FileAttachmentSave>();

            // Network and sync
            Mvx.RegisterType<IRemoteApi, RemoteApiClient>();
            Mvx.RegisterType<IFileDownloader, FileDownloader>();
            Mvx.RegisterType<IAttachmentDownloader, AttachmentDownloader>();
            Mvx.RegisterType<IProjectBinaryDownloader, ProjectBinaryDownloader>();
            Mvx.RegisterType<IThrottleFactory, ThrottleFactory>();
            Mvx.RegisterType<IJsonDeserializer, JsonDeserializer>();
            Mvx.RegisterType<IComplexObjectConfiguration, ComplexObjectConfiguration>();
            Mvx.RegisterType<IComplexObjectWriter, ComplexObjectWriter>();
            Mvx.RegisterType<ISyncObjectWriter, SyncObjectWriter>();
            Mvx.RegisterType<IFileUploadRequestMapper, FileUploadRequestMapper>();
            // One sync controller per user (initial sync, upload, resync) and one upload controller per sync screen: each listens only to its own syncs.
            Mvx.RegisterType<ISyncController, SyncController>();
            Mvx.RegisterType<IUploadController, UploadController>();
            // Unlike the transient sync and upload controllers, the attachment synchroniser is one
            // shared instance, so every screen that resolves it talks to the same object.
            Mvx.LazyConstructAndRegisterSingleton<IAttachmentSynchroniser, AttachmentSynchroniser>();
            Mvx.RegisterType<IProjectResynchroniser, ProjectResynchroniser>();

            // Registered after every service. The start view model is only built when the app
            // starts, by which time all the registrations above are in place.
            RegisterAppStart<DatabaseUpgradeViewModel>();
        }

        protected override IMvxViewModelLocator CreateDefaultViewModelLocator()
        {
            // Built through the container rather than with new, so the locator's constructor
            // parameters are resolved from the registrations made in Initialize.
            return Mvx.IocConstruct<ViewModelLocator>();
        }
    }
}
