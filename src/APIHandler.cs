/*
 * Builds request payloads for the game server and hands them to the ApplicationManager's
 * connection component, either at once or through a timed batch. Most public methods fill a
 * string-to-object dictionary and pass it with an API key to CommonSend, which wraps one APIData
 * in an APIWrapperData and sends it immediately. A few build several APIData and send them
 * together through CommonSendBatch. TRACKEVENT and GETUSERPROFILEBATCHED instead append to
 * BatchedAPI, which BatchRequest drains under a shared lock each time the Run started in Start
 * fires. Some methods return a generated client key attached to the request, and AddToCrumb keeps
 * per-type breadcrumb queues that LOGTOSERVER attaches to error reports and then clears.
 */
using UnityEngine;
using System.Collections;
using System;
using Pathfinding.Serialization.JsonFx;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using BestHTTP;
using Facebook.Unity;
using CommonExtensions;


/// <summary>
/// Start and OnDestroy are Unity lifecycle callbacks, so the batch timer starts and is aborted with
/// this component's lifetime.
/// </summary>
public class APIHandler : MonoBehaviour {

    /// <summary>
    /// Requests waiting for the next BatchRequest; add to it or read it only while holding
    /// _batchLockObject, as TRACKEVENT and GETUSERPROFILEBATCHED do, so a flush cannot clear items
    /// it has not sent.
    /// </summary>
    public ObservedList<APIData> BatchedAPI = new ObservedList<APIData>();

    private object _batchLockObject = new object();   //!< Must be an object for lock statement

    /// <summary>
    /// Handle returned by Run.Every in Start, kept so OnDestroy can call Abort on it.
    /// </summary>
    public Run BatchRun;

    /// <summary>
    /// One queue of recent strings per CRUMB_TYPE, filled by AddToCrumb; LOGTOSERVER serializes the
    /// whole dictionary into its report and then empties it.
    /// </summary>
    private Dictionary<CRUMB_TYPE, Queue<string>> BreadCrumbs = new Dictionary<CRUMB_TYPE, Queue<string>>();

    //the amount of crumbs we want for the breadcrumbs
    int MAX_CRUMBS = 100;   //default value of MAX CRUMBS

    public void Start(){
         // Schedules BatchRequest through Run.Every with 0 and Constants.BATCH_API_TIMER.
         BatchRun = Run.Every(0f,Constants.BATCH_API_TIMER, () => {
            BatchRequest();
        });
    }

    public void BatchRequest(){
        //need to lock access to the batched api linqy to prevent deleting items which havent been sent
        lock (_batchLockObject) {
            // Nothing is sent when the queue is empty, so ticks with no queued work make no call
            // to Send.
            if(BatchedAPI.Count > 0){
                string batchApi = "BatchedAPIUpdate: [ ";
                // The parameterless constructor binds here, so the batch goes out as user_actions;
                // each AddToBatch also refreshes the wrapper's connection fields.
                APIWrapperData battch = new APIWrapperData();
                foreach(APIData bapi in BatchedAPI){
                    battch.AddToBatch(bapi);
                    // batchApi only collects type keys for the log line, e.g. two queued events
                    // give "BatchedAPIUpdate: [ track_event | track_event |  ]".
                    batchApi += bapi.type +" | ";
                }
                batchApi  += " ]";
                Logger.Info(batchApi);
                Singleton<ApplicationManager>.Instance.ConnManComponent.Send(battch);
                battch = null;
                // Clearing after Send while still inside the lock means a caller queuing at the
                // same moment waits for the lock and its item lands in the next tick instead of
                // being cleared unsent.
                BatchedAPI.Clear();
            }
        }
    }


    public delegate void SpinCallbackDelegate(JSONNode q);
        


    public void OnDestroy()
    {
        if(BatchRun!=null){
            BatchRun.Abort();
        }
    }

    /// <summary>
    /// Categories for BreadCrumbs; AddToCrumb keeps a separate capped queue for each value used.
    /// </summary>
    public enum CRUMB_TYPE{
        BET_LEVEL,
        LAST
    }

    #region API Helpers

    public void AddToCrumb(CRUMB_TYPE ct, string data){
        // A queue created here is not yet in the dictionary, which is why it is stored back below.
        Queue<string> q = BreadCrumbs.ContainsKey(ct)  ? BreadCrumbs[ct] : new Queue<string>();    //get the  queue of crumbs if exists
        if(q!=null){
            //lets check if we need to dequeue items
            int toTrim = q.Count - MAX_CRUMBS;
            // Trimming happens before the enqueue, so with MAX_CRUMBS at 100 a queue at 100
            // entries grows to 101, and one at 101 drops its oldest entry and returns to 101.
            if(toTrim > 0){
                for(int i = 0 ; i < toTrim ; i++){
                    q.Dequeue();
                }
            }
            q.Enqueue(data);
            // Registers a newly created queue; for an existing one it writes back the same
            // reference.
            BreadCrumbs[ct] = q;
        }
    }

    /// <summary>
    /// Shared generator for the 15-character lowercase client keys made by the keyed request
    /// methods.
    /// </summary>
    private System.Random APIRNG = new System.Random();

    /// <summary>
    /// Wraps one request in its own APIWrapperData and sends it immediately, bypassing BatchedAPI;
    /// admin picks admin_actions over user_actions. A bool third argument binds to this overload,
    /// while a string binds to the one below.
    /// </summary>
    private void CommonSend(Dictionary<string, object> data, string apiKey, bool admin = false){
        APIData apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType(apiKey);
        var battch = new APIWrapperData(admin);
        battch.AddToBatch(apiData);
        Singleton<ApplicationManager>.Instance.ConnManComponent.Send(battch);
    }

    /// <summary>
    /// Same as above, but stamps the request with clientKey, which the keyed methods also return to
    /// their caller.
    /// </summary>
    private void CommonSend(Dictionary<string, object> data, string apiKey, string clientKey, bool admin = false){
        APIData apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType(apiKey);
        apiData.SetClientKey(clientKey);
        var battch = new APIWrapperData(admin);
        battch.AddToBatch(apiData);
        Singleton<ApplicationManager>.Instance.ConnManComponent.Send(battch);
    }

    /// <summary>
    /// Sends every item in one wrapper in list order; all of them share the single admin flag.
    /// </summary>
    private void CommonSendBatch(List<APIData> apiData, bool admin = false){
        var batch = new APIWrapperData(admin);
        foreach(var data in apiData){
            batch.AddToBatch(data);
        }
        Singleton<ApplicationManager>.Instance.ConnManComponent.Send(batch);
    }
    #endregion

    #region Client Requests

    /// <summary>
    /// Sent immediately rather than batched; wager goes as a number, unlike the string amounts in
    /// ADDCURRENCY.
    /// </summary>
    public void SPIN(string machine, long wager){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["machine"] = machine;
        data["wager"] = wager;
        CommonSend(data, "spin");
    }

    /// <summary>
    /// Sends the spin and a leaderboard request for the same tournament in one user_actions batch,
    /// spin first, asking for the SELF and GLOBAL views.
    /// </summary>
    public void TOURNAMENT_SPIN(string tournamentKey){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["tournament_key"] = tournamentKey;
        var batch = new List<APIData>();

        var apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType("tournament_spin");
        batch.Add(apiData);

        batch.Add(GET_TOURNAMENT_LEADERBOARD_FOR_BATCH(tournamentKey, LeaderboardParams.SOURCE.SELF, LeaderboardParams.SOURCE.GLOBAL ) );
        CommonSendBatch(batch);
    }

    public void ACCEPTDAILYCOMP(){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        // An empty string dictionary is sent under data; RECALCULATEDAILYCOMP builds the same
        // payload but sends it as an admin action.
        data["data"] = new Dictionary<string, string>();
        CommonSend(data, "accept_daily_comp");
    }

    public void RECALCULATEDAILYCOMP(){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["data"] = new Dictionary<string, string>();
        CommonSend(data, "recalculate_daily_comp", true);
    }

    public void ADDCURRENCY(long amt, Constants.CURRENCY cr) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Amounts travel as strings, and the currency name is the lowercased enum name; is_paid is
        // false only for CREDITS and true for every other currency.
        data["amount"] = amt.ToString();
        data["currency_name"] = cr.ToString().ToLower();
        data["is_paid"] = cr == Constants.CURRENCY.CREDITS ? false : true;
        CommonSend(data, "add_currency", true);
    }

    public void REMOVECURRENCY(long amt, Constants.CURRENCY cr) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["amount"] = amt.ToString();
        data["currency_name"] = cr.ToString().ToLower();
        CommonSend(data, "remove_currency", true);
    }

    public string GETRECENTWINNERS(string type, long next = 0, int count = 25) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["win_type"] = type;
        data["offset"] = next;
        data["count"] = count;
        // The key is attached as client_key and also returned, so the caller holds the same
        // 15-character lowercase string that went out with the request; next and count become
        // offset and count, 25 by default.
        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "get_recent_winners", ckey);
        return ckey;
    }

    public string GETRECENTTOURNAMENTWINS(string type, string tournament_key, long next = 0, int count = 10) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["win_type"] = type;
        data["offset"] = next;
        data["count"] = count;
        data["tournament_key"] = tournament_key;
        // Same keyed pattern as GETRECENTWINNERS, with a default page of 10.
        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "get_recent_tournament_spins", ckey);
        return ckey;
    }
    
    public void GETFRIENDSOFFRIEND(long friendId, long start = 0, int count = 25) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["subject_user_id"] = friendId;
        data["start"] = start;
        data["count"] = count;
        CommonSend(data, "get_user_profile_friends");
    }
    
    public void GETGIFTINGFRIENDS(Constants.CURRENCY cr, long start = 0, int count = 25) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // gift_type is the lowercased currency enum name, as in SENDUSERTOUSERGIFT and
        // USEGIFTEXCHANGE.
        data["gift_type"] = cr.ToString().ToLower();
        data["start"] = start;
        data["count"] = count;
        CommonSend(data, "get_gifting_friends");
    }

    public void SETFRIENDREQUESTSLASTSEEN() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        CommonSend(data, "set_friend_requests_last_seen");
    }

    public void SETNOTIFICATIONSSEEN()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        CommonSend(data, "set_notifications_last_seen");
    }
    
    public void GETUSERFRIENDREQUESTS(int offset = 0) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["offset"] = offset;
        CommonSend(data, "get_user_friend_requests");
    }

    public void GETNOTIFICATIONS(long offset = 0)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["offset"] = offset;
        CommonSend(data, "get_notifications");
    }

    public void SENDUSERTOUSERGIFT(List<long> uids, Constants.CURRENCY cr) {
        List<APIData> batch = new List<APIData>();
        // One send_user_to_user_gift request per recipient, all in a single batch; an empty uids
        // list still sends a wrapper with no requests and an empty connection dictionary.
        foreach(var uid in uids){
            APIData apiData = new APIData();
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["gift_type"] = cr.ToString().ToLower();
            data["to_uid"] = uid;
            apiData.SetData(data);
            apiData.SetType("send_user_to_user_gift");
            batch.Add(apiData);
        }
        CommonSendBatch(batch);
    }

    public void LOGTOSERVER(Dictionary<string, string> dict) { //could also use dict<string,object>
        //IF dict is not null check to see if we've recieved a repeat
        if( dict != null && dict.ContainsKey("sha") ) {
            // A sha seen before is sent again only if at least two minutes passed since its stored
            // time, which is then reset; e.g. first sent at minute 0, a repeat at minute 1.5
            // returns early, and one at minute 2 goes out and restarts the window.
            if( Constants.MLFilter.CurrentSessionSha.ContainsKey(dict["sha"]) ) {
                DateTime lastTime = (DateTime)Constants.MLFilter.CurrentSessionSha[dict["sha"]];
                if((DateTime.Now - lastTime).TotalMinutes >= 2.0) {
                    Constants.MLFilter.CurrentSessionSha[dict["sha"]] = DateTime.Now;
                } else {
                    Logger.Warn("Repeated error supressing: " + dict["sha"]);
                    // Returning here also leaves BreadCrumbs untouched, so they stay for the next
                    // report that is sent.
                    return;
                }
            }
            else {
                // A first sighting records the current time and falls through to send.
                Constants.MLFilter.CurrentSessionSha.Add(dict["sha"], DateTime.Now);
            }
        }
        
        
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["type"] = "error";
        if(dict != null){
            // Writes into the caller's dictionary, so any crumbs key it already had is replaced.
            dict["crumbs"] = JsonWriter.Serialize(BreadCrumbs);
        }
        // Crumbs are cleared even when dict is null, in which case they are discarded and summary
        // is sent as null.
        BreadCrumbs.Clear();
        data["summary"] = dict;
        CommonSend(data, "mobile_log");
    }

    /// <summary>
    /// This call is used to log a short description for the user reporting a bug
    /// Including: screenshot, log file
    /// </summary>
    public void MOBILELOG(string description){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["type"] = "error";

		var summDict = new Dictionary<string, string>();
		// A null or empty description falls back to the fixed text.
		var desc = string.IsNullOrEmpty(description) ? "report a bug from settings" : description;
		summDict["description"] = desc;
		summDict["source"] = "report_a_bug";

		// Only the two file names go out in uploads; nothing in this method reads or attaches the
		// files.
		var uploadArray = new String[] {
			"photo.png",
			"log.txt"
		};
		
		data["summary"] = summDict;
		data["uploads"] = uploadArray;

        CommonSend(data, "mobile_log");
    }

    public void ADDFRIEND(long friendId, Constants.SOURCE source) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["subject_user_id"] = friendId;
        data["source"] = source.ToString().ToLower();
        CommonSend(data,"add_friend");
    }
    
    public void IGNOREFRIEND(long friendId, Constants.SOURCE source) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["from_user_id"] = friendId;
        CommonSend(data,"ignore_friend_request");
    }

    public void REMOVEFRIEND(long friendId, Constants.SOURCE source) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["subject_user_id"] = friendId;
        data["source"] = source.ToString().ToLower();
        CommonSend(data,"remove_friend");
    }

    public void GETFRIENDPROFILE(Constants.SOURCE source, long friendId) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["subject_user_id"] = friendId;
        data["source"] = source.ToString().ToLower();
        CommonSend(data, "get_user_profile");
    }
    
    public void GETPROFILEPHOTOURL(string type = "jpg") {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["photo_type"] = type;
        CommonSend(data, "get_user_profile_photo_upload_url");
    }

    public void GETUSERPROFILE(Constants.SOURCE source) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Sends the current user's own id, converted with Convert.ToInt64, as the subject, so this
        // asks for the caller's own profile.
        data["subject_user_id"] = Convert.ToInt64(Singleton<ApplicationManager>.Instance.User.UserId);
        data["source"] = source.ToString().ToLower();
        CommonSend(data, "get_user_profile");
    }

    public void GETUSERFORACCOUNTSELECTION(string email) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["email"] = email;
        CommonSend(data, "get_user_for_account_selection");
    }

    /// <summary>
    /// Copies only the listed keys from profileDict into field_updates; any other key is not sent
    /// but still appears in the log line. profileDict must not be null, and its values must not be
    /// null because each is turned into a string for that log.
    /// </summary>
    public void SETUSERPROFILE(Dictionary<string, string> profileDict) {
        Dictionary<string, object> data = new Dictionary<string, object>();
		Dictionary<string, object> field_updates = new Dictionary<string, object>();
        data.Clear();
        if (profileDict.ContainsKey("first_name")) {
            field_updates["first_name"] = profileDict["first_name"];
        }

        if (profileDict.ContainsKey("last_name")) {
            field_updates["last_name"] = profileDict["last_name"];
        }

        if (profileDict.ContainsKey("country")) {
            field_updates["country"] = profileDict["country"];
        }

        if (profileDict.ContainsKey("gender")) {
            field_updates["gender"] = profileDict["gender"];
        }

        // Birth fields are left out when "0" or empty and otherwise converted with
        // Constants.SafeConvertInt32, so e.g. "0" for birth_month sends no month at all.
        if(profileDict.ContainsKey("birth_day") && profileDict["birth_day"] != "0" && profileDict["birth_day"] != String.Empty)
			field_updates["birth_day"] = Constants.SafeConvertInt32(profileDict["birth_day"]);

		if (profileDict.ContainsKey ("birth_month") && profileDict ["birth_month"] != "0" && profileDict ["birth_month"] != String.Empty)
			field_updates ["birth_month"] = Constants.SafeConvertInt32(profileDict ["birth_month"]);

		if (profileDict.ContainsKey ("birth_year") && profileDict ["birth_year"] != "0" && profileDict ["birth_year"] != String.Empty)
			field_updates ["birth_year"] = Constants.SafeConvertInt32(profileDict ["birth_year"]);

        if(profileDict.ContainsKey("description")){
            field_updates["description"] = profileDict["description"];
        }

        if(profileDict.ContainsKey("image_uploaded")){
            field_updates["image_uploaded"] = profileDict["image_uploaded"];
        }

		string[] myItemsList = profileDict.Select(kvp => kvp.Key + ": " + kvp.Value.ToString()).ToArray();
		Logger.Info("Changes Dict: " + String.Join(Environment.NewLine, myItemsList)); 

		data ["field_updates"] = field_updates;
        CommonSend(data, "set_user_profile_fields");
    }

    public void GETTOURNAMENTLAYOUT() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Uses the same get_lobby_layout key as GETLOBBYLAYOUT; only lobby_key "tournament" tells
        // the two apart.
        data["lobby_key"] = "tournament";
        CommonSend(data, "get_lobby_layout");
    }

    public void SETTOURNAMENTCONGRATSSEEN(string tKey)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["tournament_key"] = tKey;
        CommonSend(data, "set_tournament_congrats_seen");
    }

    public void GETLOBBYLAYOUT() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        CommonSend(data, "get_lobby_layout");
    }

    
    public void USEGIFTEXCHANGE(Constants.CURRENCY cr, string ExchangeKey) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["gift_type"] = cr.ToString().ToLower();
        data["exchange_key"] = ExchangeKey;
        CommonSend(data, "use_gift_exchange");
    }

    
    public void SEARCHUSERS(string query, bool filterFriend = false) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["search_query"] = query;
        data["filter_friends"] = filterFriend;
        CommonSend(data, "search_users");
    }

    public void GETHEARTLOBBY() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["gift_type"] = Constants.CURRENCY.HEARTS.ToString().ToLower();
        CommonSend(data, "get_gift_lobby");
    }

    public void PROCESS_PAYMENT(string payload, string funnelKey = "test")
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["payload"] = payload;
        data["funnel_key"] = funnelKey;
        CommonSend(data, "process_payment");
    }

    public void ENTERROOM(Machine machine, string wagerSetKey = "default") {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["machine_key"] = machine.Name;
        data["wager_set"] = wagerSetKey;
        CommonSend(data, "enter_room");
    }

    public void LEAVEROOM() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        CommonSend(data, "leave_room");
    }

    public void MIGRATEUSER(string email, bool allowCreate = false, string accessCode = "") {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["email"] = email;
        // allow_create and access_code are included only when set, so a false flag or an empty
        // code leaves the key out entirely.
        if(allowCreate) {
            data["allow_create"] = true;
        }
        if(accessCode != "") {
            data["access_code"] = accessCode;
        }

        // have to add new meta fields b/c it could have been 24 hours since login request
        Logger.GetSystemDefaults().ToList().ForEach( x => data.Add(x.Key, x.Value));

        CommonSend(data, "migrate_user");
    }

    public void SETPNTOKEN(string token){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["token"] = token;
        CommonSend(data, "set_pn_token");
    }

    public void FACEBOOKCONNECTION(string token){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["user_token"] = token;
        CommonSend(data, "facebook_connection");
    }

    public void ACCEPTPENDINGW2EGRANT(string grantKey)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["w2e_grant_key"] = grantKey;
        CommonSend(data, "accept_pending_w2e_grant");
    }
    
    public void GET_INVITE_PAYLOAD(string inviteType, string inviteSource)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["invite_type"] = inviteType;
        data["invite_source"] = inviteSource;
        CommonSend(data, "get_invite_payload");
    }
    
    public void GETREFERRALCODE()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        CommonSend(data, "get_referral_code");
    }
    
    public void GETUSERFORREFERRALCODE(string code)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["referral_code"] = code;
        CommonSend(data, "get_user_for_referral_code");
    }
    
    public void USEREFERRALCODE(string code)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["referral_code"] = code;
        CommonSend(data, "use_referral_code");
    }

    public void FACEBOOK_INVITES_SENT(string payload, string requestID, int count, string source)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["invite_payload"] = payload;
        data["invite_facebook_id"] = requestID;
        data["invite_count"] = count;
        data["invite_source"] = source;
        CommonSend(data, "facebook_invites_sent");
    }
    
    public void GET_TOURNAMENT_LEADERBOARD(string tKey, params LeaderboardParams.SOURCE[] paramList){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["tournament_key"] = tKey;
        String[] strParam = new string[paramList.Length];
        // Each view is its lowercased enum name, e.g. SELF becomes "self"; with no params, views
        // is an empty array.
        for (int i = 0; i< paramList.Length; i++) {
            strParam [i] = paramList [i].ToString().ToLower();
        }
        data["views"] = strParam;
        CommonSend(data, "get_tournament_leaderboard");
    }
    
    /// <summary>
    /// Builds the same payload as GET_TOURNAMENT_LEADERBOARD but returns it unsent so it can join a
    /// batch, as TOURNAMENT_SPIN does.
    /// </summary>
    public APIData GET_TOURNAMENT_LEADERBOARD_FOR_BATCH(string tKey, params LeaderboardParams.SOURCE[] paramList){
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["tournament_key"] = tKey;
        String[] strParam = new string[paramList.Length];
        for (int i = 0; i< paramList.Length; i++) {
            strParam [i] = paramList [i].ToString().ToLower();
        }
        data["views"] = strParam;

        var apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType("get_tournament_leaderboard");
        return apiData;
    }

    public void FTUESTEP() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        Singleton<ApplicationManager>.Instance.User.FTUEUserData = null; // Clear cache
        CommonSend(data,"ftue_step");
    }

    /// <summary>
    /// Same as FTUESTEP, but returns the client key attached to the request.
    /// </summary>
    public string KEYEDFTUESTEP() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        Singleton<ApplicationManager>.Instance.User.FTUEUserData = null; // Clear cache
        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "ftue_step", ckey);
        return ckey;
    }


    public void SENDEMPTYBATCH(string src) {
        Logger.Dev("dev_user", "Sending empty batch for " + src);
        var data = new Dictionary<string, object>();
        // The request carries an empty type and empty data, but AddToBatch still fills the
        // wrapper's connection fields, so those are sent.
        CommonSend(data,"");
    }

	/// <summary>
	/// Queues a track_event request for the next BatchRequest instead of sending it; optional
	/// fields go out as empty strings when omitted.
	/// </summary>
	public void TRACKEVENT(
		string track_type,
		string funnel_name,
		string event_source,
		string event_subsource,
		string event_context,
		string event_subcontext,
		string event_type,
		string event_phylum,
		string event_family = "",
		string event_genus = "",
        string funnel_key = "",
        string event_class = ""
		) {
        var data = new Dictionary<string, object>();        
		data["track_type"] = track_type;

		var track_data = new Dictionary<string, object>();
		track_data["funnel_name"] = funnel_name;
		track_data["event_source"] = event_source;
		track_data["event_subsource"] = event_subsource;
		track_data["event_context"] = event_context;
		track_data["event_subcontext"] = event_subcontext;
		track_data["event_type"] = event_type;
		track_data["event_phylum"] = event_phylum;
        track_data["event_class"] = event_class;

		track_data["event_family"] = event_family;
		track_data["event_genus"] = event_genus;
        track_data["funnel_key"] = funnel_key;
		// client_ts comes from DateTime.UtcNow when the event is queued, not when the batch is
		// sent.
		track_data["client_ts"] = DateTime.UtcNow.ToUnixTime();
		
        data["track_data"] = track_data;

        var apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType("track_event");

        // Same lock as BatchRequest, so this add cannot interleave with a flush in progress.
        lock(_batchLockObject){
            BatchedAPI.Add(apiData);
        }

        data = null;
        apiData = null;
	}

    public void GETUSERPROFILEBATCHED(Constants.SOURCE source){
        if (Singleton<ApplicationManager>.Instance.User.UserId == 0) {  //Default user id
			// Returns without queuing anything, so no profile request with subject 0 is built.
			return;
		}

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["subject_user_id"] = Singleton<ApplicationManager>.Instance.User.UserId;
        data["source"] = source.ToString().ToLower();

        APIData apiData = new APIData();
        apiData.SetData(data);
        apiData.SetType("get_user_profile");

        // Queued under the shared lock like TRACKEVENT, so it goes out with the next flush in the
        // user_actions wrapper.
        lock (_batchLockObject){
            BatchedAPI.Add(apiData);
        }

        data = null;
        apiData = null;
    }

    public string ACCEPTTIMEDINTERVALBONUS(string bonusName) {

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["bonus_name"] = bonusName;

        // Each call draws a fresh key from APIRNG; the returned value equals the client_key sent
        // with the request.
        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "accept_timed_interval_bonus", ckey);
        return ckey;
    }

    public void RESETTIMEDBONUS(string bonusName) {

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["bonus_name"] = bonusName;
        // Sent as an admin action with consume_count fixed at 0.
        data["consume_count"] = 0;
        CommonSend(data, "reset_timed_interval_bonus", true);
    }

    public string CLAIMINCENTIVEKEY(string ikey) {

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["incentive_key"] = ikey;

        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "claim_incentive_key", ckey);
        return ckey;
    }

    /// <summary>
    /// Same keyed pattern as the other quest calls below: a new key per call, sent as client_key
    /// and returned.
    /// </summary>
    public string ACCEPTQUESTFEATUREREWARD(string questKey) {
       Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["feature_key"] = questKey;

        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "accept_quest_feature_reward", ckey);
        return ckey;
    }

    public string SETQUESTFEATURESEEN(string questKey) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["feature_key"] = questKey;

        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "set_quest_feature_seen", ckey);
        return ckey;
    }

    public string GETQUESTFEATURES() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();

        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "get_quest_features", ckey);
        return ckey;
    }

    public string USEQUESTEXCHANGE(string exchange_key) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["exchange_key"] = exchange_key;

        var ckey = ConnectionManagerHTTP.GenerateLowerCaseString(15, APIRNG);
        CommonSend(data, "use_quest_exchange", ckey);
        return ckey;
    }

    public void ADVIEWCOMPLETE(
        string placementType,
        string adProviderKey,
        string funnelKey,
        string funnelName
        ) {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Clear();
        data["placement_type"] = placementType;
        data["ad_provider_key"] = adProviderKey;
        data["funnel_key"] = funnelKey;
        data["funnel_name"] = funnelName;

        CommonSend(data, "ad_view_complete");
    }

    public void RESETADQUOTAS() {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Unlike RESETTIMEDBONUS, this reset goes out as a user action because admin is left
        // false.
        CommonSend(data, "reset_ad_quotas");
    }
    #endregion
}
