// 005: post a comment to a group, reply to it and read the group's news feed through the community services client,
// against the stand-in services (started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using System.Net;
using CommunityServices.Client;
using CommunityServices.Models;
using Sytato.Utility.Net;

var settings = new CommunityServicesClientSettings { RequestSettings = new WebServiceRequestSettings { Credentials = new NetworkCredential("1", "") } };
var client = new CommunityServicesClient(new Uri("http://127.0.0.1:8642/community/"), settings);
var comment = client.CreateComment(new CommentDto { Text = "Practice moves to 7 pm", Destination = new AccountDto { Id = 100, Name = "Choir", Kind = AccountKind.Group } }).Created;
var reply = client.CreateReply(new ReplyDto { ItemId = comment.Id, ItemKind = ItemKind.Comment, Message = "Thanks!" }).Created;
Console.WriteLine("comment {0} got reply {1}; the group's news feed:", comment.Id, reply.Id);
foreach (var item in client.GetGroupItems(100, count: 3, repliesCount: 5).OK.Items)
	Console.WriteLine("{0} {1}: {2} ({3} replies)", item.Kind, item.Comment.Id, item.Comment.Text, item.Comment.Replies.Total);
