/*
 * Exercises the shared test library's people, chat and expertise-note calls, and its tag links, by
 * comparing what each call returns or reads back. Both tests use one library instance, so the
 * current user and database are the same for both. The second test creates its object and inserts
 * raw tag rows through Model3DTests helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Presence, chat, expertise notes and tags on the test library.
	/// </summary>
	public class CollaborationTests
	{
		static TestLibrary Library => TestLibrary.Shared;

		[Fact]
		public void PresenceAndChatMessagesRoundTripAndCleanChatEmptiesIt()
		{
			var me = Library.CurrentUser;
			Library.UpdatePersonInfo("Me", 1, 2, 3, 4, 5, 6, 7);
			// The second update replaces the first, so the persons list is expected to show the
			// later name and the last argument 8, not 7.
			Library.UpdatePersonInfo("Me again", 1, 2, 3, 4, 5, 6, 8);
			Assert.Equal(new[] { me.ToString(), "Me again", "8" }, Library.GetPersonsList().Single(p => p[0] == me.ToString()));

			int first = Library.AppendChatMessage("hello", 0), second = Library.AppendChatMessage("psst", me);
			Assert.True(first > 0 && second > first);
			var messages = new List<string>();
			// A read from just before the first id returns the highest id read and yields both
			// messages in order.
			Assert.Equal(second, Library.GetChatMessages(first - 1, messages));
			Assert.EndsWith("|Me again%*%hello", messages[0]);
			Assert.StartsWith("P", messages[1]);
			var info = Library.GetPersonsInfo().Single(p => (int)p[0] == me);
			Assert.Equal(new object[] { 1.0, 6.0, 8, "Me again", "psst", me }, new[] { info[1], info[6], info[7], info[8], info[9], info[10] });

			// This exact text is expected to return 0 and empty the chat, so a later read from 5
			// finds nothing and returns 5 itself.
			Assert.Equal(0, Library.AppendChatMessage("please clean chat", 0));
			Assert.Equal(5, Library.GetChatMessages(5, messages = new List<string>()));
			Assert.Empty(messages);
			Library.LogoutPerson();
			Assert.DoesNotContain(Library.GetPersonsList(), p => p[0] == me.ToString());
		}

		[Fact]
		public void ExpertiseNotesFormATreeAndTagsListTheirObjects()
		{
			int obj = Model3DTests.NewObject("noted"), tag = new Random().Next(1000000, int.MaxValue);
			int note = Library.AddExpertiseItem(0, "open", "crack", "see photo", obj);
			int reply = Library.AddExpertiseItem(note, null, "fixed", null);
			Assert.True(note > 0 && reply > note, string.Join("; ", Library.Errors));
			var child = Library.GetExpertiseItems(note).Single();
			// A reply shows up only as its parent's child, with null status and comment and object
			// 0; root notes come from id 0.
			Assert.Equal(new object[] { reply, note, null, "fixed", null, 0 }, new object[] { child.idNote, child.idParentNote, child.Status, child.Message, child.Comment, child.idObject });
			Assert.Contains(Library.GetExpertiseItems(0), n => n.idNote == note && n.idObject == obj && n.Comment == "see photo");
			Assert.DoesNotContain(Library.GetExpertiseItems(0), n => n.idNote == reply);

			Assert.True(Library.UpdateExpertiseItem(note, "closed", comment: "done"));
			var updated = Library.GetExpertiseItems(-1).Single(n => n.idNote == note);
			Assert.Equal(new[] { "closed", "crack", "done" }, new[] { updated.Status, updated.Message, updated.Comment });
			Assert.False(Library.UpdateExpertiseItem(note, null));
			Assert.Throws<Exception>(() => Library.AddExpertiseItem(0, "open", "", null));

			// The same pair is inserted twice, yet the tag is expected to list the object once.
			Model3DTests.Insert("insert into UserTaggingObjects (idObject, idTag) values (?, ?), (?, ?)", obj, tag, obj, tag);
			Assert.Equal(new[] { obj }, Library.GetLinkedTagObjects(tag));
		}
	}
}
