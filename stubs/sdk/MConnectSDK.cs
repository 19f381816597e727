// Stands in for the TALDAREN Connect cloud SDK (MConnectSDK), with only the types and members that
// MConnectSDKWrapper calls. The configuration file is read for real; the licence server refuses
// every activation, enrolment, licence and user list call; sign-in takes any non-empty username and
// password; the imported marks are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MConnectSDK
{
    /// <summary>
    /// Where a call comes from.
    /// </summary>
    public enum SourceType
    {
        WEB
    }

    /// <summary>
    /// Whether a cloud user is imported into the local users.
    /// </summary>
    public enum UserStatus
    {
        NotImported,
        Imported
    }

    /// <summary>
    /// The answer to a cloud call.
    /// </summary>
    public class Result
    {
        public bool CallResultOk { get; set; }
        public bool CloudStatusOk { get; set; }
        public bool IsAuth { get; set; }
        public bool IsHmiEnrolled { get; set; }
        public object Payload { get; set; }
    }

    /// <summary>
    /// Activation progress.
    /// </summary>
    public class ActivationPayload
    {
    }

    /// <summary>
    /// A licence.
    /// </summary>
    public class LicenseData
    {
    }

    /// <summary>
    /// The payload of a licence answer.
    /// </summary>
    public class LicensePayload
    {
        public LicenseData Data { get; set; }
    }

    /// <summary>
    /// The payload of a user answer.
    /// </summary>
    public class UserPayload
    {
        public List<UserData> UserList { get; set; }
    }

    /// <summary>
    /// A cloud user.
    /// </summary>
    public class UserData
    {
        public string Username { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
        public bool IsAdmin { get; set; }
        public UserStatus LoginStatus { get; set; }
    }

    /// <summary>
    /// The client of the cloud.
    /// </summary>
    public class MConnectClient
    {
        private readonly HashSet<string> importedUsers = new HashSet<string>();

        /// <summary>
        /// Ok when the configuration file can be read.
        /// </summary>
        public Task<Result> InitSDKAsync(string configurationFile, CancellationToken token, IProgress<Result> progress)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                File.ReadAllText(configurationFile);
                return Answer(true);
            }
            catch (IOException)
            {
                return Answer(false);
            }
        }

        public Task<Result> GetClientStatusAsync()
        {
            return Answer(false);
        }

        public Task<Result> TryActivationAsync(CancellationToken token, IProgress<Result> progress)
        {
            token.ThrowIfCancellationRequested();
            return Answer(false);
        }

        public Task<Result> EnrollMachineAsync(CancellationToken token, IProgress<Result> progress)
        {
            token.ThrowIfCancellationRequested();
            return Answer(false);
        }

        public Task<Result> GetLicenseAsync()
        {
            return Answer(false);
        }

        public Task<Result> getUserListAsync(bool getImage)
        {
            return Answer(false);
        }

        /// <summary>
        /// Signs in any non-empty username and password, and answers that one user.
        /// </summary>
        public Task<Result> TryUserLogin(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return Answer(false);

            UserData user = new UserData
            {
                Username = username,
                UserId = username,
                LoginStatus = importedUsers.Contains(username) ? UserStatus.Imported : UserStatus.NotImported
            };
            return Answer(true, new UserPayload { UserList = new List<UserData> { user } });
        }

        /// <summary>
        /// Records or clears the user's imported mark.
        /// </summary>
        public Task<Result> setUserImported(SourceType source, string username, bool imported)
        {
            if (imported)
                importedUsers.Add(username);
            else
                importedUsers.Remove(username);
            return Answer(true);
        }

        private static Task<Result> Answer(bool cloudStatusOk, object payload = null)
        {
            return Task.FromResult(new Result { CallResultOk = true, CloudStatusOk = cloudStatusOk, Payload = payload });
        }
    }
}
