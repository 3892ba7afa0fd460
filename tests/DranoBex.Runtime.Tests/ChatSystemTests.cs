/*
 * Exercises the branching chat history: each new message gets the next id and hangs off the
 * current tip, and switching back to an earlier message makes later additions branch from it.
 * Requests go to a local completions server built by ChatStandIn. Its replies name the roles they
 * received followed by the last message, so each reply's text shows which chain GetChatsLink sent.
 * Enumerating the link and walking a chain back from a tip show how ids and branches relate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatServer;
using DranoBex.Runtime.AI.Chat;
using Xunit;
using static DranoBex.Runtime.AI.Chat.ChatSystem;

namespace DranoBex.Runtime.Tests
{
    public class ChatSystemTests
    {
        [Fact]
        public async Task ABranchedHistorySendsOnlyTheChosenBranch()
        {
            using var server = ChatStandIn.StartOnFreePort();
            var api = new ChatApi_DeepSeek { apiUrl = server.CompletionsUrl, apiKey = ChatStandIn.DefaultKey };
            var link = new ChatSystem("trip").ChatContent;
            // Sends the chain that ends at tip, at most 10 messages back, and appends the reply as
            // an assistant message, which becomes the new tip.
            async Task<ChatMessage> Reply(ChatMessage tip)
            {
                var body = await api.CallChat(new ChatApi_DeepSeek.RequestBody(link.GetChatsLink(tip, 10)));
                return link.AddNewChat(ChatRole.Assistant, body.GetChoiceContent());
            }
            var system = link.AddNewChat(ChatRole.System, "Plan trips.");
            var north = await Reply(link.AddNewChat(ChatRole.User, "Go north"));
            var more = await Reply(link.AddNewChat(ChatRole.User, "And then?"));

            // Moving the tip back to the system message makes the next added message its second
            // child.
            link.SwitchToHistoryChat(system);
            var south = link.AddNewChat(ChatRole.User, "Go south");
            var other = await Reply(south);

            Assert.Equal("[system,user] Go north", north.content);
            Assert.Equal("[system,user,assistant,user] And then?", more.content);
            Assert.Equal("[system,user] Go south", other.content);
            // Ids keep counting across branches, so south is 5 although its parent is message 0.
            Assert.Equal((5, 0, 6), (south.id, south.LastChatID, other.id));
            // The system message now lists both of its children, 1 from the first branch and 5
            // from the new one.
            Assert.Equal(new[] { 1, 5 }, system.NextChatID);
            Assert.Equal(new[] { 0, 5, 6 }, link.GetChatsLink(other, 10, false).Select(m => m.id));
            var all = new List<int>();
            // Enumeration yields every message of every branch in id order.
            foreach (var message in link) all.Add(message.id);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, all);
        }

        [Fact]
        public void ChainsAreCutToLengthWithOrWithoutTheFirstSystemMessage()
        {
            var link = new ChatMessageLink();
            link.AddNewChat(ChatRole.System, "s");
            link.AddNewChat(ChatRole.User, "u1");
            link.AddNewChat(ChatRole.Assistant, "a1");
            var tip = link.AddNewChat(ChatRole.User, "u2");

            // With a length of 2 the walk back from the tip takes 3 then 2, and the first system
            // message 0 is still added at the end.
            Assert.Equal(new[] { 3, 2, 0 }, link.GetChatsLinkReversal(tip, 2).Select(m => m.id));
            Assert.Equal(new[] { 0, 2, 3 }, link.GetChatsLink(tip, 2).Select(m => m.id));
            // Passing false drops the extra system message, but here all four fit within 10, so 0
            // stays as part of the chain.
            Assert.Equal(new[] { 0, 1, 2, 3 }, link.GetChatsLink(tip, 10, false).Select(m => m.id));
            // A length of zero leaves only the system message, or nothing when it is not asked
            // for.
            Assert.Equal(new[] { 0 }, link.GetChatsLink(tip, 0).Select(m => m.id));
            Assert.Empty(link.GetChatsLink(tip, 0, false));
            var plain = new ChatMessageLink();
            var hi = plain.AddNewChat(ChatRole.User, "hi");
            // A chain with no system message still makes a request body with just the one user
            // message.
            Assert.Equal("user", Assert.Single(new ChatApi_DeepSeek.RequestBody(plain.GetChatsLink(hi, 5)).Messages).Role);

            // Switching to a message built outside the link throws and leaves the last message id
            // at 3.
            Assert.ThrowsAny<Exception>(() => link.SwitchToHistoryChat(new ChatMessage(1, "u1", ChatRole.User)));
            Assert.Equal(3, link.lastTimeMessageId);
        }
    }
}
