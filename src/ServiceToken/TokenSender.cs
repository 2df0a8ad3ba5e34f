/*
 * SignalR hub that adds each new connection to a group named by its UserID query value, so group
 * messages reach every connection with that ID.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Branebex.Common.ServiceToken
{
    public class TokenSender : Hub
    {
        public override async Task OnConnectedAsync()
        {
            string keyValue = Context.GetHttpContext().Request.Query["UserID"];
            await Groups.AddToGroupAsync(Context.ConnectionId, keyValue);
        }
    }
}
