/*
 * Runs MConnectSDKWrapper against the cloud SDK of stubs/sdk, the SQLite file Step.db in the
 * working directory and the Redis server on localhost. The tests check five things: InitSDK
 * depends on the configuration file being found from the current directory and is cancelled after
 * Dispose, the licence-server calls come back negative or null, sign-in needs a non-empty username
 * and password, importing writes local users and sets the cloud's imported mark, and SendMessage
 * publishes JSON on Redis.
 */
using MConnectSDK;
using Microsoft.Data.Sqlite;
using StackExchange.Redis;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Step.TellaNia.Tests
{
    /// <summary>
    /// Runs MConnectSDKWrapper against the cloud stand-in of stubs/sdk, SQLite and the Redis server
    /// that stubs/start.sh starts.
    /// </summary>
    public class MConnectSDKWrapperTests
    {
        /// <summary>
        /// Each test gets its own wrapper, because xUnit creates a new instance per test.
        /// </summary>
        private readonly MConnectSDKWrapper wrapper = new MConnectSDKWrapper();

        [Fact]
        public async Task InitSDKNeedsTheConfigurationFileOfTheWorkingDirectory()
        {
            Assert.True(await wrapper.InitSDK());

            string workingDirectory = Directory.GetCurrentDirectory();
            // Switching to a new, empty temporary directory hides the configuration file, and the
            // SDK answers not-ok when the file cannot be read.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            try
            {
                Assert.False(await wrapper.InitSDK());
            }
            finally
            {
                // The current directory is shared by the whole process, so it is restored in
                // finally; later tests open Step.db relative to it.
                Directory.SetCurrentDirectory(workingDirectory);
            }

            MConnectSDKWrapper disposed = new MConnectSDKWrapper();
            disposed.Dispose();
            // A disposed wrapper is expected to cancel InitSDK. ThrowsAnyAsync also accepts
            // subclasses such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => disposed.InitSDK());
            // Disposing one wrapper must leave the others working, both the one that already
            // exists and a newly created one.
            Assert.True(await wrapper.InitSDK());
            Assert.True(await new MConnectSDKWrapper().InitSDK());
        }

        [Fact]
        public async Task ActivationLicenceAndUserListAreRefusedByTheLicenceServer()
        {
            // The SDK answers every licence-server call with CloudStatusOk false, which the
            // wrapper is expected to report as false.
            Assert.False(await wrapper.CheckActivationData());
            Assert.False(await wrapper.TryActivation());
            Assert.False((await wrapper.Enroll()).IsHmiEnrolled);
            Assert.False(await wrapper.GetLicence());
            // Both user-list calls are expected to give null when the licence server refuses them.
            Assert.Null(await wrapper.GetUserOrganizzationList());
            Assert.Null(await wrapper.GetUserNotImported());
        }

        [Fact]
        public async Task TryUserLoginNeedsAUsernameAndPassword()
        {
            // The SDK signs in any non-empty pair and echoes the username back.
            Assert.Equal("operator", (await wrapper.TryUserLogin("operator", "s3cret")).Username);
            // An empty password gives a failed sign-in, which the wrapper reports as null.
            Assert.Null(await wrapper.TryUserLogin("operator", ""));
        }

        [Fact]
        public async Task ImportedUsersBecomeLocalUsersAndAreMarkedInTheCloud()
        {
            // Step.db persists between runs and the insert adds duplicate rows without complaint,
            // so a unique suffix makes the count below match exactly this run's two users.
            string run = Guid.NewGuid().ToString("N");
            List<UserData> users = new List<UserData>
            {
                new UserData { Username = "anna" + run, Nome = "Anna", Cognome = "Rossi", Email = "anna@plant.local", UserId = "1" + run },
                new UserData { Username = "marco" + run, Nome = "Marco", Cognome = "Bianchi", Email = "marco@plant.local", UserId = "2" + run, IsAdmin = true },
            };
            Assert.True(await wrapper.ImportConnectUsers(users));

            using (SqliteConnection connection = new SqliteConnection("Data Source=Step.db"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // The query also requires Language to equal the configured startup language, so
                // the import is expected to fill that column from ServerConfig.
                command.CommandText = "SELECT COUNT(*) FROM Users WHERE UserId IN ($first, $second) AND Language = $language";
                command.Parameters.AddWithValue("$first", users[0].UserId);
                command.Parameters.AddWithValue("$second", users[1].UserId);
                command.Parameters.AddWithValue("$language", ServerConfig.ServerStartupConfig.Language);
                // The expected value is 2L because SQLite's COUNT comes back from ExecuteScalar as
                // a long.
                Assert.Equal(2L, command.ExecuteScalar());
            }

            // The imported mark lives in the SDK client's in-memory set, so it is only seen by
            // sign-ins made through this same wrapper.
            Assert.Equal(UserStatus.Imported, (await wrapper.TryUserLogin(users[0].Username, "s3cret")).LoginStatus);
            // Removing the user clears the mark, and the next sign-in reports NotImported again.
            Assert.True(await wrapper.RemoveUserFromImported(users[0].Username));
            Assert.Equal(UserStatus.NotImported, (await wrapper.TryUserLogin(users[0].Username, "s3cret")).LoginStatus);
        }

        [Fact]
        public async Task SendMessagePublishesItOnRedis()
        {
            using (ConnectionMultiplexer redis = await ConnectionMultiplexer.ConnectAsync("localhost"))
            {
                // The subscription is made before sending, because Redis pub/sub delivers a
                // message only to channels already subscribed.
                ChannelMessageQueue messages = await redis.GetSubscriber().SubscribeAsync(RedisChannel.Literal(RedisController.MessageChannel));
                Assert.True(wrapper.SendMessage(new DTOMessageModel()));
                // The ten-second limit makes a missing message fail the test instead of hanging
                // it.
                ChannelMessage received = await messages.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
                // DTOMessageModel has no properties, so System.Text.Json serialises it as {}.
                Assert.Equal("{}", (string)received.Message);
            }
        }
    }
}
