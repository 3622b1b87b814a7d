/*
 * Saves an action with every token and id set and checks that none of these values appears as
 * plain text in the settings file. It then loads the file through ActionFactory and expects the
 * name, id, tokens and ids back, a signed-in state, and null for a type id the factory does not
 * support.
 */
using System;
using System.IO;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Xunit;

namespace TeamsAction.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedActionKeepsTokensAndIdsEncryptedAndFactoryLoadsThemBack()
        {
            var action = new TeamsActionImpl {
                Name = "To Teams", AccessToken = "access-1", TokenType = "Bearer", RefreshToken = "refresh-1", Code = "code-1",
                GroupId = "group-1", ChannelId = "channel-1", DriveId = "drive-1", ItemId = "item-1"
            };
            string settings = Path.GetTempFileName();

            action.Save(settings);

            string xml = File.ReadAllText(settings);
            // Each value is searched for as literal text, so the check passes with any encoding
            // that hides them.
            foreach (string secret in new[] { "access-1", "Bearer", "refresh-1", "code-1", "group-1", "channel-1", "drive-1", "item-1" }) {
                Assert.DoesNotContain(secret, xml);
            }
            var factory = new ActionFactory();
            Assert.True(factory.IsSupportedType(ActionFactory.TeamsActionGuid));
            Assert.Equal(new[] { ActionFactory.TeamsActionGuid }, factory.GetSupportedTypeId());
            var loaded = (TeamsActionImpl)factory.Create(ActionFactory.TeamsActionGuid, settings);
            Assert.Equal(new[] { action.Name, action.Id.ToString(), "access-1", "Bearer", "refresh-1", "code-1", "group-1", "channel-1", "drive-1", "item-1" },
                new[] { loaded.Name, loaded.Id.ToString(), loaded.AccessToken, loaded.TokenType, loaded.RefreshToken, loaded.Code, loaded.GroupId, loaded.ChannelId, loaded.DriveId, loaded.ItemId });
            // An action loaded with tokens present is expected to count as signed in.
            Assert.True(loaded.IsLoggedIn);
            // An unsupported type id gives null rather than an exception.
            Assert.Null(factory.Create(Guid.NewGuid(), settings));
        }
    }
}
