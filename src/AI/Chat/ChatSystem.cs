/*
 * Stores one conversation as a tree of messages kept in a flat list, where each message's id
 * equals its list position and it records its parent id and child ids. AddNewChat appends a
 * message under the current tip and makes the new message the tip. SwitchToHistoryChat moves the
 * tip back to an earlier message, so the next message starts a new branch. GetChatsLink follows
 * parent links back from a message to give a bounded history, oldest first, with the first system
 * message optionally placed in front. The outer class adds a title and configurable display names
 * for each role.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.AI.Chat
{
    [Serializable]
    public class ChatSystem
    {
        /// <summary>
        /// Assert has a display name in this class, but the request mapping in ChatApi_DeepSeek
        /// sends it as "user".
        /// </summary>
        public enum ChatRole
        {
            System,
            User,
            Assistant,
            Assert
        }

        [Serializable]
        public class ChatMessageLink
        {
            public List<ChatMessage> chatMessages = new List<ChatMessage>();
            public int Count => chatMessages.Count;
            /// <summary>
            /// Id of the current tip, or -1 before any message is added.
            /// </summary>
            public int lastTimeMessageId = -1;
            public ChatMessage this[int index] => chatMessages[index];
            /// <summary>
            /// The id is the current count, so ids always match list positions. Example: after A(0)
            /// and B(1), switching to A and adding C gives C id 2 and LastChatID 0, and A's
            /// NextChatID becomes [1,2].
            /// </summary>
            public ChatMessage AddNewChat(ChatRole role, string content)
            {
                var chat = new ChatMessage(chatMessages.Count, content, role);
                if (lastTimeMessageId >= 0)
                {
                    chat.LastChatID = lastTimeMessageId;
                    chatMessages[lastTimeMessageId].AddNextChat(chat);
                }
                lastTimeMessageId = chat.id;
                chatMessages.Add(chat);
                return chat;
            }
            /// <summary>
            /// IndexOf compares references because ChatMessage does not override Equals, so the
            /// instance must come from this list; the index found is also its id.
            /// </summary>
            public void SwitchToHistoryChat(ChatMessage message)
            {
                int index = chatMessages.IndexOf(message);
                if (index < 0)
                    throw new Exception("对话历史不存在");
                lastTimeMessageId = index;
            }
            /// <summary>
            /// 向上查找一个对话消息的前置对话链，返回的链是从最新到最早的顺序
            /// </summary>
            /// <param name="message">链的起点对话消息</param>
            /// <param name="length">要获取的长度，包括参数message的长度。如果为0则直接返回空值</param>
            /// <returns></returns>
            public IEnumerable<ChatMessage> GetChatsLinkReversal(ChatMessage message, int length, bool includeFirstSystem = true)
            {
                // The system message is searched for across the whole list, not only this chain.
                // Example: for the chain S(0)→U(1)→A(2)→U(3), starting at 3 with length 2 yields
                // 3, then 2, then S.
                ChatMessage firstSystem = includeFirstSystem ? chatMessages.FirstOrDefault(a => a.role == ChatRole.System) : null;
                // The post-decrement runs the body length times; a zero or negative length yields
                // no chain messages, though the system message can still be yielded afterwards.
                while (0 < length--)
                {
                    if (message == firstSystem)
                        firstSystem = null;
                    yield return message;
                    // Stops early at a root (LastChatID -1), so fewer than length messages can
                    // come back.
                    if (message.LastChatID < 0)
                    {
                        break;
                    }else
                        message = chatMessages[message.LastChatID];
                }
                // Yielded after the chain, so it comes first in GetChatsLink's reversed order; only
                // when there is one and the chain did not already reach it.
                if (firstSystem != null)
                    yield return firstSystem;
            }

            /// <summary>
            /// 向上查找一个对话消息的前置对话链
            /// </summary>
            /// <param name="message">链的起点对话消息</param>
            /// <param name="length">要获取的长度，包括参数message的长度。如果为0则直接返回空值</param>
            /// <returns></returns>
            public IEnumerable<ChatMessage> GetChatsLink(ChatMessage message, int length, bool includeFirstSystem = true) => GetChatsLinkReversal(message, length, includeFirstSystem).Reverse();

            /// <summary>
            /// A public GetEnumerator is enough for foreach, which walks every message in id order
            /// across all branches.
            /// </summary>
            public IEnumerator<ChatMessage> GetEnumerator()
            {
                foreach (var chatMessage in chatMessages)
                {
                    yield return chatMessage;
                }
            }
        }

        [Serializable]
        public class ChatMessage
        {
            /// <summary>
            /// -1 marks a root message with no parent.
            /// </summary>
            public int LastChatID = -1;
            public List<int> NextChatID = new List<int>();
            public int id = -1;
            public string content = string.Empty;
            public string ReasoningContent = string.Empty;
            /// <summary>
            /// This default is not a named member, so the GetRoleName methods return their fallback
            /// text for it.
            /// </summary>
            public ChatRole role = (ChatRole)(-1);
            /// <summary>
            /// Holds the creation time in ticks; Time is JsonIgnore, so only these ticks are
            /// serialized.
            /// </summary>
            public long dateTime = DateTime.Now.Ticks;
            [Newtonsoft.Json.JsonIgnore]
            public DateTime Time { get => new DateTime(dateTime); set => dateTime = value.Ticks; }

            public ChatMessage() { }
            public ChatMessage(int id, string content, ChatRole role)
            {
                this.id = id;
                this.content = content;
                this.role = role;
            }
            /// <summary>
            /// Rejects a negative id with ArgumentException and an id already listed with
            /// Exception, so each child id appears only once.
            /// </summary>
            public void AddNextChat(ChatMessage message)
            {
                if (message.id < 0)
                    throw new ArgumentException("不能将一个无效的对话消息id添加到另一个对话的后面");
                if (NextChatID.Contains(message.id))
                    throw new Exception("对话id重复添加");
                NextChatID.Add(message.id);
            }
        }
        public string chatTitleName = string.Empty;
        public ChatMessageLink ChatContent = new ChatMessageLink();

        public string SystemRoleName = "系统";
        public string UserRoleName = "用户";
        public string AssistantRoleName = "助手";
        public string AssertRoleName = "----";
        /// <summary>
        /// Returns the configurable display name for a role, as opposed to the wire role strings in
        /// ChatApi_DeepSeek.
        /// </summary>
        public string GetRoleName(ChatRole role) => role switch
        {
            ChatRole.System => SystemRoleName,
            ChatRole.User => UserRoleName,
            ChatRole.Assistant => AssistantRoleName,
            ChatRole.Assert => AssertRoleName,
            _ => "未知角色",
        };

        public ChatSystem() { }
        public ChatSystem(string title) {
            chatTitleName = title;
        }
    }
}
