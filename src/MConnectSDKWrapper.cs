/*
 * Wraps a shared SDK client to start it, check and carry out activation and enrollment, fetch the
 * licence and the organisation's users, log users in and mark them as imported. ConnectionIsOk
 * turns each result into a bool or a null. Activation progress and the outcomes of activation and
 * enrollment are also published through MessageServices.Current for other listeners.
 */
using MConnectSDK;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeamDev.SDK.MVVM;

namespace Step.TellaNia
{
	/// <summary>
	/// Client and licence are static, so every instance shares them; each instance has its own
	/// cancellation source, which Dispose cancels for that instance alone.
	/// </summary>
	public class MConnectSDKWrapper : IDisposable
	{
		private static MConnectClient _client { get; set; }
		/// <summary>
		/// Passed only to InitSDK, TryActivation and Enroll, so the other calls cannot be cancelled
		/// through Dispose.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		private CancellationToken _cancellationToken => _cancellationTokenSource.Token;
		/// <summary>
		/// Starts as an empty LicenseData and is replaced only when a licence call succeeds with a
		/// licence payload.
		/// </summary>
		private static LicenseData License = new LicenseData();

		public MConnectSDKWrapper()
        {
			// The first instance creates the client, and later instances reuse it.
			if (_client == null)
				_client = new MConnectClient();
        }

		public async Task<bool> InitSDK()
        {
			var res = await _client.InitSDKAsync(TALDARENConnectConstants.YAML_CONFIG_FILE, _cancellationToken, null);
			return ConnectionIsOk(res);
        }
		public async Task<bool> CheckActivationData()
		{
			var res = await _client.GetClientStatusAsync();
			if (!ConnectionIsOk(res))
				return false;

			// A reachable cloud is not enough: an unenrolled machine returns false before the
			// licence is requested.
			if (!res.IsHmiEnrolled)
				return false;

			return await GetLicence();
		}
		public async Task<bool> TryActivation()
		{
			var progress = new Progress<Result>();
			// Progress reports go to TryActivation_ProgressChanged, which forwards only successful
			// activation payloads.
			progress.ProgressChanged += TryActivation_ProgressChanged;
			var res = await _client.TryActivationAsync(_cancellationToken, progress);

			if (!ConnectionIsOk(res))
				return false;

			// There are four outcomes. Authorised and enrolled succeeds at once; authorised only
			// triggers enrollment and publishes its result; enrolled only fetches the licence;
			// neither returns true.
			if (res.IsAuth && res.IsHmiEnrolled)
			{
                UpdateClients(res);
				return true;
			}

			if (res.IsAuth && !res.IsHmiEnrolled)
			{
				res = await Enroll();
                UpdateClients(res);
                return ConnectionIsOk(res) && res.IsHmiEnrolled;
			}


			 if (res.IsHmiEnrolled && !res.IsAuth)
                return await GetLicence();
			return true;
		}
        public async Task<Result> Enroll()
        {
			var progress = new Progress<Result>();
			var res = await _client.EnrollMachineAsync(_cancellationToken, progress);
			return res;
		}
		public async Task<bool> GetLicence()
		{
			var res = await _client.GetLicenseAsync();

			// The licence is requested a second time and that payload is stored, while the return
			// value reflects only the first call.
			if(res.CallResultOk && res.Payload is LicensePayload)
            {
				var lic = await _client.GetLicenseAsync();
				License = (lic.Payload as LicensePayload).Data;
            }
			return ConnectionIsOk(res);
        }
		public async Task<List<UserData>> GetUserOrganizzationList(bool getImage = false)
        {
			// Each call re-runs the activation check, which includes a licence fetch, before
			// listing users; any failure gives null rather than an empty list.
			var connectionStatus = await CheckActivationData();
			if (!connectionStatus)
				return null;
			var res = await _client.getUserListAsync(getImage);
			if (!ConnectionIsOk(res))
				return null;

			if (res.Payload is UserPayload payload)
				return payload.UserList;
			
			return null;
		}
		public async Task<List<UserData>> GetUserNotImported()
        {
			var res = await GetUserOrganizzationList(true);
			if (res == null)
				return null;

			// Images are requested, and users already marked Imported are dropped.
			return res.Where(x => x.LoginStatus != UserStatus.Imported).ToList();
		}
		public async Task<UserData> TryUserLogin(string username, string password)
        {
			var res = await _client.TryUserLogin(username, password);

			if (!ConnectionIsOk(res))
				return null;

			//GET THE USER SINCE THE LIST HAS LENGHT 1 ONLY IF operrazion went OK
			if (res.Payload is UserPayload payload)
			{
				// Returns the first user in the list; an empty list or a payload that is not a
				// user payload gives null.
				if (payload.UserList.Count() > 0)
					return payload.UserList.First();
			}

			return null;
		}
		private void TryActivation_ProgressChanged(object sender, Result res)
		{
			if(ConnectionIsOk(res) && res.Payload is ActivationPayload payload)
            {
				MessageServices.Current.Publish("CONNECT_ACTIVATION_NOTIFICATIONS", null, payload);
			}
		}
		private void UpdateClients(object res)
        {
			MessageServices.Current.Publish("CONNECT_CONNECTION_DATA", null, res);
		}
        #region IDisposable
        public void Dispose()
		{
			// Cancels only this instance's token, and the shared client stays in place for other
			// instances.
			_cancellationTokenSource.Cancel();
		}
        #endregion IDisposable


        #region Utility Functions

        private bool ConnectionIsOk(Result res)
        {
			// Both the call and the cloud must report success.
			return res.CallResultOk && res.CloudStatusOk;
		}
        #endregion Utility Functions
        public async Task<bool> ImportConnectUsers(List<UserData> connectUserList)
		{
			UsersController userController = new UsersController();
			foreach (var user in connectUserList)
			{
				// Each user is created locally, with an empty second argument and the server
				// language, before being marked imported remotely. The loop stops at the first
				// failed mark and returns false, leaving the earlier users created and marked. An
				// empty list returns true.
				userController.CreateTALDARENConnectUser(user.Username, "", user.Nome, user.Cognome, ServerConfig.ServerStartupConfig.Language,
					user.Email, user.UserId, user.IsAdmin);
				
				var res = await _client.setUserImported(SourceType.WEB, user.Username, true);
				if (!ConnectionIsOk(res))
					return false;
			}
			return true;
        }
		public async Task<bool> RemoveUserFromImported(string username)
        {
			var res = await _client.setUserImported(SourceType.WEB, username, false);
			return ConnectionIsOk(res);
        }

		public bool SendMessage(DTOMessageModel message)
        {
			// Returns true whenever RedisController.SendMessage returns without throwing.
			RedisController.SendMessage(message);
			return true;
        }
	}
}
