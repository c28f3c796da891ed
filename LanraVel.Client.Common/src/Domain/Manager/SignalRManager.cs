/*
 * Keeps a SignalR hub connection to the messaging service and routes server push messages into
 * sync and form-data handling. Connect builds the connection with the current access token,
 * registers three message handlers, subscribes to Closed and starts it. Failures are reported and
 * logged, not thrown. When the connection closes, OnConnectionClosed checks connectivity, waits,
 * and calls Connect again, which builds a new connection. Disconnect unsubscribes from Closed
 * before stopping, so a deliberate stop does not start that reconnect path.
 */
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using LanraVel.Common.Framework.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class SignalRManager : SingletonBase<SignalRManager>, ISingletonManageable
    {
        HubConnection _formDataHubConnection;
       
        public async Task Connect()
        {
            try
            {
                // Any state other than Connected, such as Reconnecting or Disconnected, leads to a
                // new connection that replaces the field.
                if (!App.IsRemoteReachable || (_formDataHubConnection?.State == HubConnectionState.Connected))
                {
                    return;
                }

                var url = ApiService.Environment.MessagingUrl;
                // The token is read once here. The provider returns this same value for every
                // attempt made by this connection, including automatic reconnects.
                var token = ApiService.CurrentToken.AccessToken;

                _formDataHubConnection = new HubConnectionBuilder()
                    .WithUrl($"{url}/mob/mobileHub", options =>
                    {
                        options.AccessTokenProvider = () => Task.FromResult(token);
                    })
                    .WithAutomaticReconnect()
                    .Build();

                _formDataHubConnection.On("DeviceRegistrationUpdated", async () =>
                {
                    await ApplicationManager.Instance.StartSync(false);
                });

                _formDataHubConnection.On<List<Guid>>("FormDataUpdated", ids =>
                {
                    SignalRDebugMessage("OnServerFormDataUpdated: " + string.Join(",", ids));
                    // Form updates are ignored while no user is authenticated.
                    if (!UserManager.Instance.IsAuthenticated)
                    {
                        return;
                    }
                    FormDataManager.Instance.OnServerFormDataUpdated(ids);
                });

                _formDataHubConnection.On<List<Guid>>("FormDataDeleted", FormDataManager.Instance.OnServerFormDeleted);

                _formDataHubConnection.Closed += OnConnectionClosed;
                await _formDataHubConnection.StartAsync();
            }
            catch (Exception ex)
            {
                AppCenterManager.Instance.Report($"SignalR start failed with {ex}", "Connect");
                SignalRDebugMessage($"SignalR start failed with {ex}");
            }
        }

        private async Task OnConnectionClosed(Exception arg)
        {
            SignalRDebugMessage($"Closed {arg}");
            // No reconnect is tried while offline or when the remote service is not reachable
            // after the connectivity check.
            if (!App.IsOnline)
            {
                return;
            }

            await ApplicationManager.Instance.CheckConnectivity();
            if (!App.IsRemoteReachable)
            {
                return;
            }

            // Waits 10000 ms (10 s) before rebuilding the connection.
            await Task.Delay(10000);
            SignalRDebugMessage("Reconnecting...");
            await Connect();
        }

        public async Task Disconnect()
        {
            try
            {
                if (_formDataHubConnection == null)
                {
                    return;
                }

                // The handler is removed first so that the Closed event raised by StopAsync does
                // not trigger the reconnect path.
                _formDataHubConnection.Closed -= OnConnectionClosed;
                await _formDataHubConnection?.StopAsync();
            }
            catch (Exception ex)
            {
                AppCenterManager.Instance.Report(ex, callerMethod: "Disconnect");
            }
        }
        
        /// <summary>
        /// Logs at Verbose level under the SignalR log type.
        /// </summary>
        public void SignalRDebugMessage(string message)
        {
            AppLogManager.Log(message, AppLogManager.LogType.SignalR, Microsoft.AppCenter.LogLevel.Verbose);
        }
    }
}
