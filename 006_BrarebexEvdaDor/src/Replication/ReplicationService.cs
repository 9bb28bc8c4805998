/*
 * Sends replication artifacts to partner hosts by writing them to a database, and hands artifacts
 * received from a host to handlers registered per artifact type. On the sending side, the
 * artifact's configuration attribute supplies its target roles and priority. Target connections
 * are filtered by those roles and each artifact is serialized together with the chosen host keys.
 * From there the artifacts either go straight to the database (sync) or into a per-priority queue
 * that a background drain empties in batches. The drain runs one at a time, guarded by a flag and
 * a lock. After it or a failure, a delayed run is scheduled 10 seconds later, and failed batches
 * are requeued. On the receiving side, DistributeArtifacts deserializes payloads, groups them by
 * runtime type, runs the matching handlers under per-type locks and returns the ids the caller may
 * treat as done.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using ARSoft.Tools.Net;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Microsoft.SqlServer.Server;

using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Serialization;

using Newtonsoft.Json;

using Formatting = Newtonsoft.Json.Formatting;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Brarebex.EvdaDor.Replication
{
	public abstract class ReplicationService : IReplicationService, IHostRestrictedReplicationService
	{
		/// <summary>
		/// SQL Server error number for a deadlock victim; a batch that fails with it is sent again
		/// at once instead of being requeued.
		/// </summary>
		private const int SqlServerDeadlockError = 1205;
		/// <summary>
		/// Lazy, so the database service is resolved only when the first commit opens a connection.
		/// </summary>
		private readonly Lazy<IDatabaseService> _DatabaseService;
		/// <summary>
		/// Handlers keyed by artifact type. SubscribeTo replaces a value with a new collection
		/// instead of changing it, so a collection already returned by GetArtifactHandlers is not
		/// affected by later subscriptions.
		/// </summary>
		private readonly Dictionary<Type, IReadOnlyCollection<ReplicationDataHandler<ReplicationArtifact>>> _Handlers = new();
		private readonly object _HandlersLock = new();

		/// <summary>
		/// One queue per priority; GetPendingArtifacts takes from High first and from
		/// InfrastructureOnly last.
		/// </summary>
		private readonly Dictionary<ReplicationPriority, ConcurrentQueue<SerializedArtefact>> _PendingArtifacts =
			new()
			{
				{ ReplicationPriority.High, new ConcurrentQueue<SerializedArtefact>() }, { ReplicationPriority.Normal, new ConcurrentQueue<SerializedArtefact>() },
				{ ReplicationPriority.Low, new ConcurrentQueue<SerializedArtefact>() }, { ReplicationPriority.VeryLow, new ConcurrentQueue<SerializedArtefact>() },
				{ ReplicationPriority.InfrastructureOnly, new ConcurrentQueue<SerializedArtefact>() }
			};

		/// <summary>
		/// One lock object per artifact type, so handlers for the same type never run at the same
		/// time while handlers for different types may.
		/// </summary>
		private readonly ConcurrentDictionary<Type, Lazy<object>> _DistributionLocks = new();
		/// <summary>
		/// Starts on the first logged database failure and is reset on the next successful write,
		/// which also logs that replication works again.
		/// </summary>
		private readonly Stopwatch _ReplicationToDatabaseExceptionLoggedAge = new();
		/// <summary>
		/// Guards _IsReplicationToDatabaseRunning and _DelayedReplicationCallbackToken.
		/// </summary>
		private readonly object _ReplicationToDatabaseLock = new();

		/// <summary>
		/// Non-null while a delayed drain is registered; ReplicatePendingEntriesToDatabaseAsync
		/// refuses to start while it is set.
		/// </summary>
		private DispatcherCookie _DelayedReplicationCallbackToken;
		/// <summary>
		/// Read once without the lock as a quick check and again inside the lock before it is set.
		/// </summary>
		private bool _IsReplicationToDatabaseRunning;
		private static readonly TimeSpan DatabaseReplicationErrorLoggingInterval = TimeSpan.FromMinutes(1);

		/// <summary>
		/// The diagnostics service is used only to register this service's trace category; both
		/// arguments are required.
		/// </summary>
		protected ReplicationService([NotNull] IDiagnosticsService diagnosticsService, [NotNull] Lazy<IDatabaseService> databaseService)
		{
			if (diagnosticsService == null)
				throw new ArgumentNullException(nameof(diagnosticsService));
			_DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));

			Trace = new Trace("Brarebex.EvdaDor.Replication");
			diagnosticsService.RegisterTraceCategory("Replication service", Trace);
		}

		protected Trace Trace { get; }

		#region Exclude Host

		/// <inheritdoc />
		public void ReplicateExcludeHost<T>(IEnumerable<T> artifacts, string hostToExclude)
			where T : ReplicationArtifact
		{
			// Targets every partner whose key differs from hostToExclude, compared without regard
			// to case.
			ReplicateConstrained(artifacts, s => !s.Equals(hostToExclude, StringComparison.OrdinalIgnoreCase));
		}

		#endregion

		#region Subscribe, Unsubscribe, Replicate

		/// <inheritdoc />
		public event EventHandler<ReplicationPartnerAddedEventArgs> ReplicationPartnerAdded;

		/// <inheritdoc />
		public IReplicationService SubscribeTo<T>(ReplicationDataHandler<T> handler)
			where T : ReplicationArtifact
		{
			// Runs before registration, so a type that cannot be deserialized fails when it
			// subscribes, not when data arrives.
			ValidateReplicationType<T>();

			lock (_HandlersLock)
			{
				// Wraps the typed handler in an untyped one that casts each artifact to T. A new
				// list is built from the existing handlers so any earlier list stays unchanged;
				// the first handler for a type gets a one-element array.
				_Handlers[typeof(T)] = _Handlers.TryGetValue(typeof(T), out IReadOnlyCollection<ReplicationDataHandler<ReplicationArtifact>> existingHandlers)
					                       ? new List<ReplicationDataHandler<ReplicationArtifact>>(existingHandlers)
					                                  {
						                                  all => handler(new ReplicationData<T>(
							                                                 all.Artefacts.Select(info => new ArtifactInfo<T>(info.Id, (T)info.Artifact, info.GatewayRoleKey)),
							                                                 this))
					                                  }
					                       : new ReplicationDataHandler<ReplicationArtifact>[]
					                         {
						                         all => handler(new ReplicationData<T>(all.Artefacts.Select(info => new ArtifactInfo<T>(info.Id, (T)info.Artifact, info.GatewayRoleKey)),
						                                                               this))
					                         };
			}

			// Returns this so subscriptions can be chained.
			return this;
		}

		/// <summary>
		/// When the type has public instance properties, it needs a public constructor with at
		/// least one parameter named like a property with its first letter lowered. For example,
		/// property HostName with constructor (string hostName) passes, but (string host) does not.
		/// Without properties, a public parameterless constructor is required. Otherwise
		/// NotSupportedException is thrown.
		/// </summary>
		private static void ValidateReplicationType<T>()
		{
			var type = typeof(T);
			var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

			ConstructorInfo constructor;
			if (properties.Any())
			{
				constructor = type.GetConstructors()
				                  .FirstOrDefault(c =>
				                                  c.GetParameters()
				                                   .FullOuterJoin(properties, p => p.Name, p => GetLowerCaseName(p.Name), (l, r) => new { Constructor = l, Property = r })
				                                   .Any(e => e.Constructor != null && e.Property != null));
			}
			else
			{
				constructor = type.GetConstructor(Array.Empty<Type>());
			}

			if (constructor == null)
				throw new NotSupportedException($"The type {type.FullName} doesn't have a suitable constructor for JSON serialization.");
		}

		/// <summary>
		/// Lowers only the first character: "HostName" becomes "hostName" and "URL" becomes "uRL".
		/// </summary>
		private static string GetLowerCaseName(string name)
		{
			return char.ToLowerInvariant(name[0]) + name.Substring(1);
		}


		/// <summary>
		///		Schickt Daten an die unterschiedlichen Empfängerrollen und Hosts.
		/// </summary>
		/// <typeparam name="T">Die Art des Replikationsschlüssels.</typeparam>
		/// <param name="artifacts">Die Daten die versendet werden sollen.</param>
		public void Replicate<T>([NotNull] IEnumerable<T> artifacts)
			where T : ReplicationArtifact
		{
			// Queues the artifacts and returns without waiting for the database write.
			ReplicateInternal(artifacts, false);
		}

		/// <inheritdoc />
		public void ReplicateSync<T>(IEnumerable<T> artifacts) 
			where T : ReplicationArtifact
		{
			// Blocks until the batch has been written, or has been requeued after a failure.
			ReplicateInternal(artifacts, true);
		}

		protected void ReplicateInternal<T>(IEnumerable<T> artifacts, bool replicateSynchronously) where T : ReplicationArtifact
		{
			if (artifacts == null)
				throw new ArgumentNullException(nameof(artifacts));

			// Materialized once so the source is not enumerated again by the checks below.
			var artifactList = artifacts.ToArray();
			if (artifactList.Length == 0)
				return;

			// The first artifact decides for the whole batch: if it is marked for the bridgehead
			// gateway only, the target is that single role, dropped if null; otherwise all
			// associated partners.
			var associatedPartner = ReplicateOnlyToBridgeheadGatewayRole.IsDefined(artifactList[0])
				                        ? new[] { GetBridgeheadGatewayRole() }.NotNull().MaterializeIfRequired()
				                        : GetAllAssociatedPartners().MaterializeIfRequired();

			// Without any partners, the batch is still written when running as Intranet,
			// Management or LocalMailGw; in any other role it is silently dropped.
			if (associatedPartner.Any()
			    || ServiceManagement.CurrentRole == EvdaDorRoles.Intranet
			    || ServiceManagement.CurrentRole == EvdaDorRoles.Management
			    || ServiceManagement.CurrentRole == EvdaDorRoles.LocalMailGw)
			{
				Replicate(artifactList, associatedPartner, replicateSynchronously);
			}
		}

		/// <inheritdoc />
		public void Replicate<T>(T artifact)
			where T : ReplicationArtifact
		{
			// Single artifact path; goes through the queued, asynchronous route.
			Replicate(artifact.AsEnumerable());
		}

		protected void ReplicateConstrained<T>(IEnumerable<T> artifacts, Func<string, bool> hostPredicate) where T : ReplicationArtifact
		{
			// A null sequence throws; an empty one returns without doing anything.
			artifacts = artifacts?.Execute() ?? throw new ArgumentNullException(nameof(artifacts));

			var artifact = artifacts.FirstOrDefault();

			if (artifact == null)
				return;

			// The attribute is read again by the Replicate overload; this lookup rejects an
			// unconfigured type before any host filtering.
			if (!ReplicationArtefactConfigurationAttribute.TryGetReplicationArtefactConfiguration(artifact, out var roles, out var priority))
				throw new InvalidOperationException($"The class {typeof(T).FullName} has no ReplicationArtifactConfigurationAttribute set.");

			// The host predicate is applied to connection keys after the
			// bridgehead-or-all-partners choice, so excluding the bridgehead can leave no
			// connections.
			var connections = (ReplicateOnlyToBridgeheadGatewayRole.IsDefined(artifact)
				                   ? new[] { GetBridgeheadGatewayRole() }.NotNull().MaterializeIfRequired()
				                   : GetAllAssociatedPartners().MaterializeIfRequired()).Where(s => hostPredicate(s.Key)).Execute();

			// Unlike ReplicateInternal, only the Intranet role continues without connections, and
			// this path is always asynchronous.
			if (connections.Any() || ServiceManagement.CurrentRole == EvdaDorRoles.Intranet)
			{
				Replicate(artifacts, connections, false);
			}
		}

		protected void OnReplicationPartnerAdded(ReplicationPartnerAddedEventArgs e)
		{
			// Raises ReplicationPartnerAdded for subclasses that detect a new partner.
			ReplicationPartnerAdded.Raise(this, e);
		}

		protected void Replicate<T>([NotNull] IEnumerable<T> artifacts, IEnumerable<RoleConnectionConfigurationElement> targetConnections, bool replicateSynchronously = false)
			where T : ReplicationArtifact
		{
			artifacts = artifacts?.Execute() ?? throw new ArgumentNullException(nameof(artifacts));

			var artifact = artifacts.FirstOrDefault();

			if (artifact == null)
				return;

			if (!ReplicationArtefactConfigurationAttribute.TryGetReplicationArtefactConfiguration(artifact, out var roles, out var priority))
				throw new InvalidOperationException($"The class {typeof(T).FullName} has no ReplicationArtifactConfigurationAttribute set.");

			// Keeps only connections whose kind matches a role flag of the artifact type; see
			// FilterHosts.
			var hostKeys = FilterHosts(targetConnections, roles).Execute();

			// A Gateway with no matching host drops the batch. Other roles continue and serialize
			// the artifacts with an empty host list.
			if (ServiceManagement.CurrentRole == EvdaDorRoles.Gateway && !hostKeys.Any())
			{
				return;
			}

			// The queue is chosen by the first artifact's priority, and every artifact of the
			// batch goes into it.
			var items = _PendingArtifacts[priority];

			hostKeys = hostKeys.Execute();

			if (!artifacts.Any())
				return;

			// One serializer instance is shared by the whole batch.
			var serializer = CreateSerializer();
			// Deferred query: the serialization into SerializedArtefact happens only when the sync
			// or async path below enumerates it.
			var serializedArtifactsWithType = artifacts.Execute()
			                                           .Select(artifact => new
			                                                               {
				                                                               artifact,
				                                                               type = artifact.GetType()
			                                                               })
			                                           .Select(a => new
			                                                        {
				                                                        a,
				                                                        replicationArtifact = new SerializedArtefact(a.artifact, hostKeys, serializer)
			                                                        })
			                                           .Select(a => (a.replicationArtifact, a.a.type));

			if (replicateSynchronously)
			{
				var isFirstRun = true;

				// The provider is called in a loop until it returns nothing. The first call yields
				// this batch and the second yields an empty sequence, which ends the loop. The
				// same ending also schedules a delayed drain of the queues. After a failure the
				// batch is requeued into the priority queues, so the call still returns normally.
				ReplicateToDatabaseInternalAsync(() =>
				                                 {
					                                 if (!isFirstRun)
					                                 {
						                                 return Enumerable.Empty<(SerializedArtefact replicationArtifact, ReplicationPriority priority)>();
					                                 }

					                                 isFirstRun = false;

					                                 return serializedArtifactsWithType.Select(e => (e.replicationArtifact, priority));
				                                 },
				                                 CancellationToken.None)
				                        .ConfigureAwait(false)
				                        .GetAwaiter()
				                        .GetResult();

				return;
			}

			// Grouped by runtime type only to log a count per type; artifacts are enqueued group
			// by group.
			var itemsToReplicate = serializedArtifactsWithType
			                       .GroupBy(item => item.type, element => element.replicationArtifact)
			                       .Select(groupedArtifact => new
			                                                  {
				                                                  type = groupedArtifact.Key,
				                                                  artifacts = groupedArtifact.Execute()
			                                                  });

			var builder = new StringBuilder();
			builder.AppendLineFormat("Replicating {0} items with priority {1} to {2}.", artifacts.Execute().Count, priority, hostKeys.Join(", "));
			builder.AppendLine();

			foreach (var itemToReplicate in itemsToReplicate)
			{
				builder.AppendLineFormat("\t- {0} of type {1}", itemToReplicate.artifacts.Count, itemToReplicate.type.Name);

				itemToReplicate.artifacts.Foreach(items.Enqueue);
			}

			Trace.Verbose(builder.ToString());

			// Fire-and-forget drain. If a drain is already running it picks the new items up in
			// its loop. If a delayed run is pending, this call returns false and the items wait
			// for that run, at most 10 seconds.
			Task.Factory.StartNew(() => ReplicatePendingEntriesToDatabaseAsync());
		}

		/// <summary>
		/// Web connections are kept only for ManagementRole and service connections only for
		/// IntranetRole; any other connection kind is never kept. Example: with roles =
		/// IntranetRole and connections web "m1" and service "i1", only "i1" is returned.
		/// </summary>
		private static IEnumerable<string> FilterHosts(IEnumerable<RoleConnectionConfigurationElement> targetConnections, ReplicationTargetRoles roles)
		{
			return targetConnections.Where(connection => (connection is WebRoleConnectionConfigurationElement && roles.HasFlag(ReplicationTargetRoles.ManagementRole))
			                                             || (connection is ServiceRoleConnectionConfigurationElement && roles.HasFlag(ReplicationTargetRoles.IntranetRole)))
			                        .Select(connection => connection.Key);
		}

		/// <summary>
		/// Returns the ids the caller may treat as handled: ids the handlers reported plus the ids
		/// of duplicate payloads.
		/// </summary>
		protected IEnumerable<Guid> DistributeArtifacts(IEnumerable<TransportableArtefact> artifacts, string hostKey)
		{
			// Scopes the trace entries written while distributing under one operation; disposed
			// when the method returns.
			using (var traceOperation = Trace.StartOperation("Distributing replication artifacts"))
			{
				var serializer = CreateSerializer();

				// Transports carrying identical Data are grouped, so each payload is deserialized
				// and handled once under its first id. Example: three transports with the same
				// data and ids A, B and C are handled as A, while B and C are always returned at
				// the end.
				var receivedArtifacts = artifacts.GroupBy(e => e.Data, e => e.Id, (e, g) => new
				                                                                            {
					                                                                            Artefact = e,
					                                                                            Ids = g.MaterializeIfRequired()
				                                                                            })
				                                 .MaterializeIfRequired();

				Trace.Verbose("Received {0} replication artifacts", receivedArtifacts.Count);

				// A failed deserialization yields the Invalid artifact rather than null, so it
				// passes the null filter and is grouped under its own type. All handlers of a type
				// receive the same item list. An id counts as completed if any of them returns it,
				// because the results are merged with Distinct. Execute forces every handler to
				// run before the summary is logged.
				var resultList = receivedArtifacts
				                 .Select(transportableArtifact => new
				                                                  {
					                                                  transportableArtifact,
					                                                  artifact = DeserializeArtifactOrNull(serializer, transportableArtifact.Artefact)
				                                                  })
				                 .Where(a => a.artifact != null)
				                 .Select(a => new
				                              {
					                              a.transportableArtifact,
					                              a.artifact,
					                              type = a.artifact.GetType()
				                              })
				                 .GroupBy(a => a.type, a => new
				                                            {
					                                            Artefact = a.artifact,
					                                            Id = a.transportableArtifact.Ids.First()
				                                            })
				                 .Select(artifactGroup => new
				                                          {
					                                          artifactGroup,
					                                          handlers = GetArtifactHandlers(artifactGroup.Key, hostKey)
				                                          })
				                 .Where(a => a.handlers != null)
				                 .Select(a => new
				                              {
					                              a.artifactGroup,
					                              a.handlers,
					                              itemsInGroup = a.artifactGroup.Select(b => new ArtifactInfo<ReplicationArtifact>(b.Id, b.Artefact, hostKey)).Execute()
				                              })
				                 .SelectMany(a => a.handlers, (a, handler) => new
				                                                              {
					                                                              a.artifactGroup,
					                                                              a.itemsInGroup,
					                                                              handler
				                                                              })
				                 .Select(a => new
				                              {
					                              a.artifactGroup,
					                              a.itemsInGroup,
					                              completedIds = ExecuteHandler(() => a.handler(new ReplicationData<ReplicationArtifact>(a.itemsInGroup, this, hostKey)), a.artifactGroup.Key).MaterializeIfRequired()
				                              })
				                 .GroupBy(a => new
				                               {
					                               a.artifactGroup.Key,
					                               a.itemsInGroup
				                               },
				                          a => a.completedIds)
				                 .Select(groupedCompletedIds => new
				                                                {
					                                                groupedCompletedIds.Key.Key,
					                                                groupedCompletedIds.Key.itemsInGroup,
					                                                completedIds = groupedCompletedIds.SelectMany(e => e).Distinct().MaterializeIfRequired()
				                                                })
				                 .Execute();

				var builder = new StringBuilder();
				builder.AppendLineFormat("Distributed {0} different groups of elements.", resultList.Count);
				builder.AppendLine();
				builder.AppendLine("Replication groups:");

				foreach (var artifactGroup in resultList)
				{
					builder.AppendFormat("\t- {0} of {1} items of type {2} where distributed successfully.", artifactGroup.completedIds.Count, artifactGroup.itemsInGroup.Count, artifactGroup.Key.Name);

					// Fewer distinct completed ids than items means some were not confirmed; the
					// caller gets only the confirmed ids.
					if (artifactGroup.completedIds.Count < artifactGroup.itemsInGroup.Count)
					{
						builder.AppendFormat($"Warning: Distribution incomplete. Will retry later.");
					}

					builder.AppendLine();
				}

				Trace.Verbose(builder.ToString());

				// Ids beyond the first of each duplicate group are returned whatever the handlers
				// did.
				return resultList.SelectMany(e => e.completedIds)
				                 .Concat(receivedArtifacts.SelectMany(e => e.Ids.Skip(1)));
			}
		}

		/// <summary>
		/// TypeNameHandling.Auto writes a type name wherever the runtime type differs from the
		/// declared one. This lets DeserializeArtifactOrNull read as ReplicationArtifact and still
		/// get the concrete type. The SerializationBinder instance resolves those names, and
		/// assembly names are written in simple form.
		/// </summary>
		internal static JsonSerializer CreateSerializer()
		{
			return JsonSerializer.Create(JsonSerialize.ConfigureSerialization(new JsonSerializerSettings
			                                                                  {
				                                                                  TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
				                                                                  TypeNameHandling = TypeNameHandling.Auto,
				                                                                  SerializationBinder = new SerializationBinder()
			                                                                  }, true, false));
		}

		/// <summary>
		/// Any exception is logged with the content cut to 16*1024-20 characters, and
		/// ReplicationArtifact.Invalid is returned instead.
		/// </summary>
		private ReplicationArtifact DeserializeArtifactOrNull(JsonSerializer formatter, string data)
		{
			try
			{
				return formatter.Deserialize<ReplicationArtifact>(new JsonTextReader(new StringReader(data)));
			}
			catch (Exception ex)
			{
				Trace.ExceptionAsWarning(5372, ex, "A replication artifact could not be deserialized. The item will be retried at a later time. Error: {0}\n\nContent:\n{1}", ex.Message, data.WithMaxLength(16 * 1024 - 20));
				return ReplicationArtifact.Invalid;
			}
		}

		/// <summary>
		/// Lookup order: a resynchronize request resynchronizes the sending host; the Invalid
		/// artifact's type and types without a registered handler get a handler that returns every
		/// id; otherwise the registered handlers are returned. Virtual, so a subclass can add
		/// types.
		/// </summary>
		protected virtual IEnumerable<ReplicationDataHandler<ReplicationArtifact>> GetArtifactHandlers([NotNull] Type type, string hostKey)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (type == typeof(ResynchronizeServerArtifact))
			{
				return ((ReplicationDataHandler<ReplicationArtifact>)(infos => ResynchronizeHost(hostKey, infos))).AsEnumerable();
			}

			if (type == ReplicationArtifact.Invalid.GetType())
			{
				return ((ReplicationDataHandler<ReplicationArtifact>)(info => info.Artefacts.Select(a => a.Id))).AsEnumerable();
			}

			lock (_HandlersLock)
			{
				if (_Handlers.TryGetValue(type, out var handler))
				{
					Trace.Verbose("Returning handler for artifact group {0}.", type.FullName);

					return handler;
				}
			}

			Trace.Warning(1923, "An artifact of type {0} was received from the Intranet Role, but no handler is defined for this type.", type.FullName);

			return ((ReplicationDataHandler<ReplicationArtifact>)(info => info.Artefacts.Select(a => a.Id))).AsEnumerable();
		}

		/// <summary>
		/// Resynchronizes only the host the artifacts came from, then reports all of them as
		/// completed.
		/// </summary>
		private IEnumerable<Guid> ResynchronizeHost(string hostKey, ReplicationData<ReplicationArtifact> data)
		{
			ReSynchronizeHosts(hostKey.AsEnumerable());
			return data.Artefacts.Select(a => a.Id);
		}

		/// <summary>
		/// The handler result is materialized inside the type's lock, so lazily written handler
		/// work also runs under it. Any exception is logged and yields no ids, so none of the group
		/// counts as completed.
		/// </summary>
		private IEnumerable<Guid> ExecuteHandler(Func<IEnumerable<Guid>> handler, Type artifactType)
		{
			try
			{
				Trace.Verbose("Executing replication handler for {0}.", artifactType.FullName);
				IReadOnlyCollection<Guid> result;

				// Lazy inside GetOrAdd means that when two threads add the same type at once, both
				// lock the one stored object, even if a second wrapper was created and thrown
				// away.
				lock (_DistributionLocks.GetOrAdd(artifactType, t => new Lazy<object>(() => new object())).Value)
				{
					result = handler().MaterializeIfRequired();
				}

				Trace.Verbose("Executing replication handler for {0} completed. {1} artifacts where successfully.", artifactType.FullName, result.Count);
				return result;
			}
			catch (Exception ex)
			{
				Trace.ExceptionAsWarning(4503, ex, "An unexpected error occurred while processing replication artifacts. Please report this error to the EvdaDor support.\r\n\r\nError: {0}", ex.Message);
				return Enumerable.Empty<Guid>();
			}
		}

		#endregion

		#region Producer/Consumer to Replication server

		/// <summary>
		/// Lazy iterator that yields at most 513 items, each taken from the highest-priority
		/// non-empty queue at that moment. It stops early once all queues are empty. Items leave
		/// the queues only as the caller enumerates.
		/// </summary>
		private IEnumerable<(SerializedArtefact artifact, ReplicationPriority priority)> GetPendingArtifacts()
		{
			for (var i = 0; i <= 512; i++) // Nicht unendlich, sonst wird die Methode nie beendet
			{
				if (_PendingArtifacts[ReplicationPriority.High].TryDequeue(out var item))
				{
					yield return (item, ReplicationPriority.High);
				}
				else if (_PendingArtifacts[ReplicationPriority.Normal].TryDequeue(out item))
				{
					yield return (item, ReplicationPriority.Normal);
				}
				else if (_PendingArtifacts[ReplicationPriority.Low].TryDequeue(out item))
				{
					yield return (item, ReplicationPriority.Low);
				}
				else if (_PendingArtifacts[ReplicationPriority.VeryLow].TryDequeue(out item))
				{
					yield return (item, ReplicationPriority.VeryLow);
				}
				else if (_PendingArtifacts[ReplicationPriority.InfrastructureOnly].TryDequeue(out item))
				{
					yield return (item, ReplicationPriority.InfrastructureOnly);
				}
				else
				{
					yield break;
				}
			}
		}

		/// <summary>
		/// Takes the first 8 bytes of the Guid's byte array as a row version; GetArtifactId is the
		/// reverse.
		/// </summary>
		public static byte[] GetRowVersionFromId(Guid id)
		{
			var bytes = id.ToByteArray();
			var result = new byte[8];
			Array.Copy(bytes, 0, result, 0, 8);
			return result;
		}

		/// <summary>
		/// Pads the row version with zeros to 16 bytes. An 8-byte value passed through
		/// GetArtifactId and then GetRowVersionFromId comes back unchanged, while a row version
		/// longer than 16 bytes makes CopyTo throw.
		/// </summary>
		public static Guid GetArtifactId(byte[] rowVersion)
		{
			var rowVersionWithPadding = new byte[16];
			rowVersion.CopyTo(rowVersionWithPadding, 0);
			return new Guid(rowVersionWithPadding);
		}

		/// <summary>
		/// Starts only when no drain is running and no delayed run is registered; a rejected call
		/// returns false. Cancellation also yields false, and the flag is cleared in finally
		/// whatever the outcome.
		/// </summary>
		protected virtual async Task<bool> ReplicatePendingEntriesToDatabaseAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			if (_IsReplicationToDatabaseRunning)
			{
				return false;
			}
			lock (_ReplicationToDatabaseLock)
			{
				if (_IsReplicationToDatabaseRunning)
				{
					return false;
				}
				if (_DelayedReplicationCallbackToken != null)
				{
					return false;
				}

				_IsReplicationToDatabaseRunning = true;
				_DelayedReplicationCallbackToken = null;
			}

			try
			{
				return await ReplicateToDatabaseInternalAsync(GetPendingArtifacts, cancellationToken);
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			finally
			{
				_IsReplicationToDatabaseRunning = false;
			}
		}

		/// <summary>
		/// Uses one connection for the whole drain and reopens it if it is closed. Each pass takes
		/// a batch from the provider. An empty batch schedules the next delayed run and returns
		/// true.
		/// </summary>
		private async Task<bool> ReplicateToDatabaseInternalAsync(Func<IEnumerable<(SerializedArtefact artifact, ReplicationPriority priority)>>  artifactProvider, CancellationToken cancellationToken)
		{
			using (var traceOperation = Trace.StartOperation($"Committing replication data to database"))
			{
				using (var connection = _DatabaseService.Value.CreateConnection())
				{
					while (true)
					{
						if (connection.State == ConnectionState.Closed)
						{
							await connection.OpenAsync(cancellationToken);
						}

						var artifacts = artifactProvider().Execute();

						if (artifacts.Count == 0)
						{
							ScheduleNextReplicationToDatabase();
							return true;
						}

						while (true)
						{
							try
							{
								// Records are built lazily by ConvertPendingArtifact, so a
								// deadlock retry converts the same batch again.
								await ReplicateToDatabaseAsync(
								                               artifacts.SelectMany(a => ConvertPendingArtifact(a.Item1, a.Item2)),
								                               cancellationToken);

								// A running stopwatch means a failure was logged earlier, so the
								// restore message is written once per outage.
								if (_ReplicationToDatabaseExceptionLoggedAge.IsRunning)
								{
									_ReplicationToDatabaseExceptionLoggedAge.Reset();
									Trace.Information("The connection to the database has been restored and the replication system is now working.");
								}

								break;
							}
							catch (SqlException) when (cancellationToken.IsCancellationRequested)
							{
								return false;
							}
							catch (SqlException e) when (e.Number == SqlServerDeadlockError)
							{
								// There was a deadlock, retry immediately
							}
							catch (SqlException ex)
							{
								// The batch is requeued and a retry is scheduled; the outer loop
								// then asks the provider for the next batch.
								HandleException(ex, artifacts);
								break;
							}
							catch (OperationCanceledException)
							{
								// The operation has been canceled. Stop processing.
								return false;
							}
							catch (ThreadAbortException)
							{
								// The service is being stopped. Stop processing.
								return false;
							}
							catch (Exception ex)
							{
								HandleException(ex, artifacts);
								break;
							}
						}
					}
				}
			}
		}

		private void ScheduleNextReplicationToDatabase()
		{
			lock (_ReplicationToDatabaseLock)
			{
				// One delayed run at a time; it clears its token before it starts, else the token
				// it leaves behind would turn that run and every later one away.
				if (_DelayedReplicationCallbackToken == null)
				{
					// The callback clears the token under the lock before starting the drain, so
					// that drain is not rejected by its own registration.
					_DelayedReplicationCallbackToken = Dispatcher.RegisterCallback(TimeSpan.FromSeconds(10),
					                                                               () =>
					                                                               {
						                                                               lock (_ReplicationToDatabaseLock)
							                                                               _DelayedReplicationCallbackToken = null;
						                                                               return ReplicatePendingEntriesToDatabaseAsync();
					                                                               }
					                                                              );
				}
			}
		}

		/// <summary>
		/// The first failure starts the stopwatch and is logged. Later failures are logged only
		/// when more than DatabaseReplicationErrorLoggingInterval has passed since it started.
		/// Every failure requeues the batch and schedules a delayed run.
		/// </summary>
		private void HandleException(Exception ex, IEnumerable<(SerializedArtefact artifact, ReplicationPriority priority)> artefacts)
		{
			if (!_ReplicationToDatabaseExceptionLoggedAge.IsRunning || _ReplicationToDatabaseExceptionLoggedAge.Elapsed > DatabaseReplicationErrorLoggingInterval)
			{
				_ReplicationToDatabaseExceptionLoggedAge.Start();
				Trace.ExceptionAsWarning(2505, ex, "Unable to save replication data to the database. Another attempt will be executed in at most 10 seconds. Error: {0}", ex.Message);
			}

			Requeue(artefacts);
			ScheduleNextReplicationToDatabase();
		}

		/// <summary>
		/// Each item goes back to the queue of its own priority, behind any items queued since it
		/// was taken.
		/// </summary>
		private void Requeue(IEnumerable<(SerializedArtefact artifact, ReplicationPriority priority)> artifacts)
		{
			foreach (var item in artifacts)
			{
				var (artefact, priority) = item;
				_PendingArtifacts[priority].Enqueue(artefact);
			}
		}

		/// <summary>
		/// Writes the converted records; SqlException and the other exceptions it throws drive the
		/// retry and requeue handling in ReplicateToDatabaseInternalAsync.
		/// </summary>
		protected abstract Task ReplicateToDatabaseAsync(IEnumerable<SqlDataRecord> records, CancellationToken cancellationToken);
		protected abstract DbContext CreateDatabaseReplicationContext();

		#endregion

		#region Abstract methods

		public abstract byte[] GetReplicationToken(string name);
		public abstract void UpdateReplicationToken(string userManagementReplicationTokenName, byte[] replicationToken);
		public abstract void RequestResynchronization();
		/// <summary>
		/// May return null; callers pass the result through NotNull before using it as a target.
		/// </summary>
		protected abstract ServiceRoleConnectionConfigurationElement GetBridgeheadGatewayRole();
		protected abstract IEnumerable<RoleConnectionConfigurationElement> GetAllAssociatedPartners();
		public abstract void ReSynchronizeHosts(IEnumerable<string> enumerable);
		/// <summary>
		/// May produce several records for one artifact, since the results are flattened with
		/// SelectMany.
		/// </summary>
		protected abstract IEnumerable<SqlDataRecord> ConvertPendingArtifact(SerializedArtefact artifact, ReplicationPriority priority);

		#endregion
	}
}
