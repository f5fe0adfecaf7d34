/*
 * Client-side sync service that talks to a JSON web service at one URI. Connect fetches server
 * info once and caches the server id. SubmitItems and GetLatestItems stamp each request with that
 * id and the client id, sending whatever m_serverId holds, which is null until Connect has
 * succeeded. Every call builds a fresh JsonSyncClient from the current settings and checks the
 * reply's version against the local constant. Service-unavailable, bad-request and transport
 * failures are turned into exceptions. Disconnect closes the pooled connections of the configured
 * connection group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Server;

namespace Lorvinix.Sync.WebService
{
	public sealed class JsonSyncService<TSyncItem> : ISyncService
		where TSyncItem : SyncItem, new()
	{
		private const string c_webServiceExceptionMessagePrefix = "Web service error: ";
		private const string c_unsupportedVersionMessageFormat = "Unsupported version {0} (current version {1}).";
		private const string c_badRequest = "BadRequest returned. Request: {0}, Response: {1}";

		public JsonSyncService(Uri syncUri, string clientId, WebServiceRequestSettings webServiceRequestSettings)
		{
			m_syncUri = syncUri;
			m_webServiceRequestSettings = webServiceRequestSettings;
			m_clientId = clientId;
		}

		public bool CompressesRequestContent { get; set; }
		public bool IndentsJson { get; set; }
		public string ServerId { get { return m_serverId; } }

		public void Connect(IWorkState state)
		{
			// only need to connect once
			if (m_serverId != null)
				return;

			// If anything throws, m_serverId stays null, so a later Connect call tries again.
			try
			{
				var response = CreateJsonSyncClient().GetServerInfo();
				if (!response.ServiceUnavailable)
				{
					var serverInfo = response.OK;
					if (serverInfo.Version != SyncServerInfoResponse.CurrentVersion)
						throw new SyncClientException(StringUtility.FormatInvariant(c_unsupportedVersionMessageFormat, serverInfo.Version, SyncServerInfoResponse.CurrentVersion));
					// An empty id is rejected too, since the null check above treats any non-null
					// value as already connected.
					if (StringUtility.IsNullOrEmpty(serverInfo.ServerId))
						throw new SyncClientException("Server ID is null or empty.");
					m_serverId = serverInfo.ServerId;
				}
				else
				{
					throw new ServiceUnavailableException(StringUtility.FormatInvariant("Connect service unavailable for SyncItem type {0}.", typeof(TSyncItem)));
				}
			}
			catch (WebServiceException ex)
			{
				// Transport failures are rewrapped, so callers see SyncClientException with the
				// original as the inner exception.
				throw new SyncClientException(c_webServiceExceptionMessagePrefix + ex.Message, ex);
			}
		}

		public SyncSubmitResult<SyncItem> SubmitItems(IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings, IWorkState state)
		{
			var clientIds = new SyncClientIds()
			{
				ServerId = m_serverId,
				ClientId = m_clientId,
			};
			var syncSubmitItemsRequest = new WebService.SyncSubmitItemsRequest()
			{
				ClientIds = clientIds,
				Items = items,
				CanPatch = settings.CanPatch,
			};
			try
			{
				var response = CreateJsonSyncClient().SubmitItems(syncSubmitItemsRequest);
				// OK is tested before ServiceUnavailable; a reply with neither is treated as a bad
				// request.
				if (response.OK != null)
				{
					var result = response.OK;
					if (result.Version != SyncSubmitResult<SyncItem>.CurrentVersion)
						throw new SyncClientException(StringUtility.FormatInvariant(c_unsupportedVersionMessageFormat, result.Version, SyncSubmitResult<SyncItem>.CurrentVersion));
					return result;
				}
				else if (response.ServiceUnavailable)
				{
					throw new ServiceUnavailableException(StringUtility.FormatInvariant("SubitItems service unavailable for SyncItem type {0}.", typeof(TSyncItem)));
				}
				else
				{
					// The message carries only the request's client ids, not the submitted items,
					// plus the server's bad-request body.
					throw new SyncClientException(StringUtility.FormatInvariant(c_badRequest, JsonUtility.ToJson(syncSubmitItemsRequest.ClientIds), response.BadRequest));
				}
			}
			catch (WebServiceException ex)
			{
				throw new SyncClientException(c_webServiceExceptionMessagePrefix + ex.Message, ex);
			}
		}

		public SyncLatestItemsResult<SyncItem> GetLatestItems(SyncMilestones milestones, SyncLatestItemsSettings settings, IWorkState state)
		{
			// Null arguments are replaced by empty defaults, so no milestones or id filters are
			// sent.
			milestones = milestones ?? new SyncMilestones();
			settings = settings ?? new SyncLatestItemsSettings();
			var clientIds = new SyncClientIds()
			{
				ServerId = m_serverId,
				ClientId = m_clientId,
			};
			// Empty id lists are sent as null, so the request's NullValueHandling.Ignore drops
			// them from the JSON.
			var syncGetLatestItemsRequest = new SyncGetLatestItemsRequest()
			{
				ClientIds = clientIds,
				PermissionMilestone = milestones.PermissionMilestone,
				ItemMilestone = milestones.ItemMilestone,
				CanPatch = settings.CanPatch,
				RequestedItemIds = settings.RequestedItemIds.NullIfEmpty(),
				UploadedItemIds = settings.UploadedItemIds.NullIfEmpty(),
			};
			try
			{
				var response = CreateJsonSyncClient().GetLatestItems(syncGetLatestItemsRequest);
				if (response.OK != null)
				{
					var result = response.OK;
					if (result.Version != SyncLatestItemsResult<SyncItem>.CurrentVersion)
						throw new SyncClientException(StringUtility.FormatInvariant(c_unsupportedVersionMessageFormat, result.Version, SyncLatestItemsResult<SyncItem>.CurrentVersion));
					return result;
				}
				else if (response.ServiceUnavailable)
				{
					throw new ServiceUnavailableException(StringUtility.FormatInvariant("GetLatestItems service unavailable for SyncItem type {0}.", typeof(TSyncItem)));
				}
				else
				{
					throw new SyncClientException(StringUtility.FormatInvariant(c_badRequest, JsonUtility.ToJson(syncGetLatestItemsRequest.ClientIds), response.BadRequest));
				}
			}
			catch (WebServiceException ex)
			{
				throw new SyncClientException(c_webServiceExceptionMessagePrefix + ex.Message, ex);
			}
		}

		public void Disconnect(IWorkState state)
		{
			// Nothing is closed when no connection group name is set. Otherwise only that group's
			// connections on the sync URI's service point are closed, with counts logged before
			// and after.
			if (m_webServiceRequestSettings.ConnectionGroupName != null)
			{
				var servicePoint = System.Net.ServicePointManager.FindServicePoint(m_syncUri);
				Log.Debug("Closing {0} connections for {1}.", servicePoint.CurrentConnections, m_syncUri);
				servicePoint.CloseConnectionGroup(m_webServiceRequestSettings.ConnectionGroupName);
				Log.Debug("{0} connections remain for {1}.", servicePoint.CurrentConnections, m_syncUri);
			}
		}

		private JsonSyncClient CreateJsonSyncClient()
		{
			// A new client is built on each call, so it picks up the current
			// CompressesRequestContent and IndentsJson values; changing them affects the next
			// request.
			return new JsonSyncClient(m_syncUri, new JsonSyncClientSettings()
			{
				RequestSettings = m_webServiceRequestSettings,
				JsonInputSettings = CreateInputSettings(),
				JsonOutputSettings = CreateOutputSettings(),
				CompressesRequestContent = CompressesRequestContent,
			});
		}

		private JsonInputSettings CreateInputSettings()
		{
			var inputSettings = SyncJsonUtility.CreateInputSettings<TSyncItem>();
			// Unknown properties in replies are skipped rather than failing the parse.
			inputSettings.IgnoresExtraProperties = true;
			return inputSettings;
		}

		private JsonOutputSettings CreateOutputSettings()
		{
			var outputSettings = SyncJsonUtility.CreateOutputSettings<TSyncItem>();
			// IndentsJson changes only the formatting of outgoing JSON.
			outputSettings.IsIndented = IndentsJson;
			return outputSettings;
		}

		readonly Uri m_syncUri;
		readonly WebServiceRequestSettings m_webServiceRequestSettings;
		readonly string m_clientId;
		string m_serverId;

		static readonly Logger Log = LogManager.GetLogger("JsonSyncService");
	}
}
