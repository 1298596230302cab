/*
 * Runs a line-based request/response protocol over a pair of pipes, which a subclass supplies
 * through ReadLine and WriteLine and opens in Initialize. Each outgoing call is one '<'-prefixed
 * line of ';'-separated escaped fields; the call then blocks until a response line arrives or
 * TimeoutSeconds passes. Incoming text is cut into lines and sorted by first character into
 * ResponseQueue or RequestQueue. Peer requests that arrive during a wait are therefore kept for
 * Update, which hands them one at a time to CommandHandler and writes back a '>OK' or '>ERROR'
 * line.
 */
using System.Collections.Generic;
using System;
using AppCore;

namespace App.Ipc
{
	public abstract class ProtocolClient
	{

		/// <summary>
		/// Filled by ReceveData: lines starting with '&gt;' go to RequestQueue and lines starting
		/// with '&lt;' go here, with the prefix stripped and the oldest first.
		/// </summary>
		protected List<string> RequestQueue = new List<string>();
		protected List<string> ResponseQueue = new List<string>();
		/// <summary>
		/// Upper bound on one wait in GetBlockingData, compared against differences of
		/// GameLog.Time.
		/// </summary>
		public float TimeoutSeconds = 3.0f;
		/// <summary>
		/// Minimum gap between two sends that share a throttle key in the four-argument
		/// SendRequestOut.
		/// </summary>
		private const double minDelay = 0.1;
		protected double ElapsedSeconds;
		/// <summary>
		/// Set when the last wait ran out. The next request first waits again for that late reply,
		/// so that replies stay matched to their calls.
		/// </summary>
		protected bool TimedOut;
		
		/// <summary>
		/// Maps each throttle key to the time of its last send.
		/// </summary>
		private Dictionary<string,double> idleTimesLookup = new Dictionary<string, double>();
	
		public virtual bool Release() {
			return true;
		}

		/// <summary>
		/// Sends five positional fields. The result only says whether the peer answered OK followed
		/// by at least one more field.
		/// </summary>
		public bool Execute(string i_filename, string iLanguage, string iEditionFilename, string iCampaignFilename, string iSubCampaignNamespace)
		{
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(i_filename);
			in_callparams.Add(iLanguage);
			in_callparams.Add(iEditionFilename);
			in_callparams.Add(iCampaignFilename);
			in_callparams.Add(iSubCampaignNamespace);
			System.Collections.Generic.List<string> outaList;
			bool result= SendRequestOut("Execute",in_callparams,out outaList);
			return result;
		}
		/// <summary>
		/// Returns the first field after the leading OK, so the response 'OK;42' gives '42'.
		/// </summary>
		public string GetParameter(string paramname)
		{
			System.Collections.Generic.List<string> outaList;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(paramname);
			SendRequestOut("GetParameter",in_callparams,out outaList);
			if (outaList.Count>0){
				return outaList[0];
			}
			return string.Empty;
		}
		public string GetParameters()
		{
			System.Collections.Generic.List<string> outaList;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			SendRequestOut("GetParameters",in_callparams,out outaList);
			if (outaList.Count>0){
				return outaList[0];
			}
			return string.Empty;
		}
		/// <summary>
		/// The field after OK is itself a status. 'OK;OK;a;b' gives wait false and o_out [a, b];
		/// any other second status leaves wait true. The return value only reports whether the
		/// transport call succeeded.
		/// </summary>
		public bool GetResponse(int in_id, out bool wait, out System.Collections.Generic.List<string> o_out){
			wait = true;
			o_out = new System.Collections.Generic.List<string>();
			
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(in_id.ToString());
			bool result=  SendRequestOut("GetResponse",in_callparams,out outaData);
			if (!result) {
				return false;
			}
			if (outaData.Count<1){
				return true;
			}
			if (outaData[0]!="OK"){
				return true;
			}
			wait = false;
			for (int i=1 ; i < outaData.Count;i+=1){
				o_out.Add(outaData[i]);
			}
			return true;
		}
		/// <summary>
		/// The empty key argument makes the throttle key just 'StreamingInfo', since there are no
		/// fields. The reply must be exactly a non-empty directory and an integer, so
		/// 'OK;/data;100' gives '/data' and 100.
		/// </summary>
		public bool GetStreamingInfo(out string dataDirectory, out int totalSpace) {
			dataDirectory = string.Empty;
			totalSpace = 0;
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			bool result=  SendRequestOut("StreamingInfo",in_callparams, out outaData,string.Empty);
			if (result && outaData.Count==2 && outaData[0]!=string.Empty){
				bool winit=int.TryParse(outaData[1],out totalSpace);
				if (winit){
					dataDirectory=outaData[0];
					return true;
				}
			}
			return false;
		}
		public virtual bool Initialize() 
		{
			return true;
		}
		/// <summary>
		/// Throttled per block name with the key 'IsBlockValid#' plus the name. Within minDelay of
		/// the last send for that name, it returns false without asking. Otherwise it is true only
		/// when the peer echoes the name followed by '1'.
		/// </summary>
		public bool IsBlockValid(string name){
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(name);
			bool result=  SendRequestOut("IsBlockValid",in_callparams,out outaData,string.Empty);
			if (result && outaData.Count==2 && outaData[0].Equals(name) && outaData[1].Equals("1")){
				return true;
			}
			return false;
		}
		/// <summary>
		/// 'OK;1;17' sets i_StillRunning true and o_compileId 17. Any first field other than '0'
		/// counts as running.
		/// </summary>
		public bool IsProcessFinished(string iName, out bool i_StillRunning, out int o_compileId){
			i_StillRunning = false;
			o_compileId = 0;
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(iName);
			bool result=  SendRequestOut("IsProcessFinished",in_callparams,out outaData);
			if (!result || outaData.Count !=2 ){
				return false;
			}
			i_StillRunning=outaData[0]!="0";
	 		result=int.TryParse(outaData[1],out o_compileId);
			return result;
		}
		public void LogToConsole(string msg){
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(msg);		
			SendRequestOut("LogToConsole",in_callparams,out outaData);
		}
		/// <summary>
		/// An empty tutorial id sends the command with no fields.
		/// </summary>
		public void OpenHelpCms(string tutorialid){
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			if (tutorialid!=string.Empty){
				in_callparams.Add(tutorialid);
			}
			System.Collections.Generic.List<string> outaList;
			SendRequestOut("OpenHelpCMS",in_callparams,out outaList);
		}
		public void Schedule(string iLanguage, string iEditionFilename, string iCampaignFilename, string iCampaignScheduleOptions, string iSubCampaignNamespace)
		{
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(iLanguage);
			in_callparams.Add(iEditionFilename);
			in_callparams.Add(iCampaignFilename);
			in_callparams.Add(iCampaignScheduleOptions);
			in_callparams.Add(iSubCampaignNamespace);

			System.Collections.Generic.List<string> outaList;
			SendRequestOut("Schedule",in_callparams,out outaList);

		}
		/// <summary>
		/// Packs the call name, its parameter string and any extra fields into one SendRequest
		/// command. The handle is the second field after OK, so 'OK;x;7' returns 7, and a missing
		/// or non-numeric field returns -1.
		/// </summary>
		public int SendRequest(string i_callname, string i_params, List<string> i_callparams){
			System.Collections.Generic.List<string> outaList;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(i_callname);
			in_callparams.Add(i_params);
			if (i_callparams !=null){
				in_callparams.AddRange(i_callparams);
			}				
			if (!SendRequestOut("SendRequest",in_callparams,out outaList)){
				return -1;
			}
			int handle=-1;
			bool result=outaList.Count>1 && int.TryParse(outaList[1],out handle);
			if (!result){
				return -1;
			}
			return handle;
		}
		public void NeededBlock(string name){
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(name);
			SendRequestOut("NeededBlock",in_callparams,out outaData);
		}
		public void SetParameter(string name, string para){
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(name);
			in_callparams.Add(para);
			SendRequestOut("SetParameter",in_callparams,out outaData);
		}
		/// <summary>
		/// The throttle key is 'SetStreamingInfo#' plus the directory. Repeated calls for one
		/// directory within minDelay are dropped even when totalSize differs.
		/// </summary>
		public void SetStreamingInfo(string directory, int totalSize) 
		{
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(directory);
			in_callparams.Add(totalSize.ToString());
			string datacntx="SetStreamingInfo#";
			datacntx+=directory;
			SendRequestOut("SetStreamingInfo",in_callparams,out outaData,datacntx);
		}
		public void SetValidBlock(string name) {
			System.Collections.Generic.List<string> outaData;
			System.Collections.Generic.List<string> in_callparams = new System.Collections.Generic.List<string>();
			in_callparams.Add(name);
			SendRequestOut("SetValidBlock",in_callparams,out outaData);
		}
		/// <summary>
		/// Handles at most one queued peer request per call. Call it regularly so requests received
		/// during blocking waits get answered.
		/// </summary>
		public void Update()
		{
			ProcessMessages();
		}

		/// <summary>
		/// Escapes the five characters the protocol treats as special as a backslash plus two
		/// decimal digits of the character code, so 'a;b' becomes 'a\59b'. A null input gives an
		/// empty string.
		/// </summary>
		string Encode(string l){
			string result=string.Empty;
			if (l!=null){
				foreach (char i in l) {
					switch (i){
					case '\\':result+="\\92";continue;
					case '&':result+="\\38";continue;
					case '=':result+="\\61";continue;
					case ';':result+="\\59";continue;
					case '\n':result+="\\10";continue;
					default:result+=i;continue;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Splitting on ';' before decoding works because Encode never leaves a bare ';'. It keeps
		/// decoding after a bad field and returns false if any field failed.
		/// </summary>
		bool Decode2(out string[] decoded, string i_compound)
		{
			bool noproblem = true;
			decoded = i_compound.Split(';');
			for (int i=0;i<decoded.Length;i+=1)
			{
				string s = decoded[i];
				if (!Decode1(out decoded[i],s)){
					noproblem = false;
				}
			}
			return noproblem;
		}

		/// <summary>
		/// Reverses Encode. Each backslash must be followed by two digits naming one of the five
		/// escaped codes. '\59' gives ';', while '\65' or a trailing '\5' returns false, leaving
		/// the text decoded up to that point.
		/// </summary>
		bool Decode1(out string decoded, string i_code)
		{
			decoded = string.Empty;
			for (int i=0;i<i_code.Length;i+=1)
			{
				char l;
				if (i_code[i]=='\\'){
					if (i+2>=i_code.Length){
						return false;
					}
					int dig1 = i_code[i+1] - '0';
					int dig0 = i_code[i+2] - '0';
					if (dig1 < 0 || dig1 > 9) { return false; }
					if (dig0 < 0 || dig0 > 9) { return false; }
					
					int o = dig1*10 + dig0;
					switch (o)
					{
						case 92:l='\\';break;
						case 38:l='&';break;
						case 61:l='=';break;
						case 59:l=';';break;
						case 10:l='\n';break;
						default:return false;
					}
					// Together with the loop increment, this moves past the backslash and both
					// digits.
					i+=2;
				}else{
					l=i_code[i];
				}
				decoded+=l;
			}
			return true;
		}
		/// <summary>
		/// Joins the encoded fields with ';', with no leading separator.
		/// </summary>
		void EncodeOut(out string o_string, List<string> i_list){
			o_string=string.Empty;
			for (int i=0;i<i_list.Count;i+=1){
				if (i!=0){
					o_string+=";";
				}
				o_string+=Encode(i_list[i]);	
			}
		}
		/// <summary>
		/// Unthrottled send. Three-argument calls bind here, because C# prefers the overload that
		/// needs no default parameter. The response 'OK;42' becomes ['42']. Fewer than two fields,
		/// or a first field other than OK, returns false and leaves the decoded fields in
		/// o_outData.
		/// </summary>
		bool SendRequestOut(string i_sCmd,IEnumerable<string> i_listData,out System.Collections.Generic.List<string> o_outData) {
			o_outData = new System.Collections.Generic.List<string>();
			// After a timeout the unmatched reply may still arrive, so it is awaited and thrown
			// away first. If that wait also times out, the call fails without sending.
			if (TimedOut){
				GetBlockingData();
				if (TimedOut){
					return false;
				}
			}
			string sSend="<";
			sSend+=i_sCmd;
			if (i_listData!=null){
				foreach (string s in i_listData) {
					sSend+=";";
					sSend+=Encode(s);
				}
			}
			WriteLine(sSend);
			string receive = GetBlockingData();
			// Decode1 results are ignored here, so a malformed field keeps whatever part decoded
			// before the error.
			string [] allReceives = receive.Split(';');
			o_outData = new List<string>(allReceives);
			for (int i=0; i<o_outData.Count;i+=1)
			{
				string decoded;
				Decode1(out decoded,o_outData[i]);
				o_outData[i] = decoded;
			}
			if (o_outData.Count < 2){
				return false;
			}
			if (o_outData[0]!="OK")
			{
				return false;
			}
			o_outData.RemoveAt(0);
			return true;
		}
		/// <summary>
		/// Throttled send, used when a fourth argument is given. An empty i_function_name builds
		/// the key from the command and its fields, e.g. 'IsBlockValid#b1'. A new key is seeded
		/// minDelay+0.1 in the past, so its first call always sends. Later calls within minDelay of
		/// the last send return false with an empty list and send nothing.
		/// </summary>
		bool SendRequestOut(string i_sCmd,IEnumerable<string> i_listData,out System.Collections.Generic.List<string> o_outData, string i_function_name = "")
		{
			o_outData = new System.Collections.Generic.List<string>();
			bool result=false;
			if (i_function_name.Length==0){
				i_function_name=i_sCmd;
				foreach (string s in i_listData) {
					i_function_name+="#";
					i_function_name+=s;
				}
			}
			double nowtime = GameLog.Time();
			
			if (!idleTimesLookup.ContainsKey(i_function_name)){
				idleTimesLookup[i_function_name]= nowtime - minDelay - 0.1;}
			if (nowtime-idleTimesLookup[i_function_name]>=minDelay){	
				result=SendRequestOut(i_sCmd,i_listData,out o_outData);
				idleTimesLookup[i_function_name]= nowtime;
			}

			return result;
		}
		/// <summary>
		/// Reads whatever is available without waiting, then takes the oldest queued peer request,
		/// if there is one.
		/// </summary>
		bool GetRequestNullBlocking(out string o_requestline){
			o_requestline=string.Empty;
			ReadNonBlocking();
			if (RequestQueue.Count > 0) {
				o_requestline = RequestQueue[0];
				global::AppCore.GameLog.Log("got request line " + o_requestline);
				RequestQueue.RemoveAt(0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Polls every 5 ms until a response line is queued, the reader reports end of stream, or
		/// TimeoutSeconds passes. It returns the oldest response, or an empty string if there is
		/// none. Peer requests read in the meantime stay queued for ProcessMessages.
		/// </summary>
		string GetBlockingData(){
			TimedOut=false;
			double starttime = global::AppCore.GameLog.Time();
			double timepassed=0;
			while (ResponseQueue.Count == 0)	{
				if (!ReadNonBlocking())
				{
					GameLog.LogError("WinWatchdogStub: eof");
					break;
				}
				System.Threading.Thread.Sleep(5);
				timepassed = global::AppCore.GameLog.Time() - starttime;
				if (timepassed>TimeoutSeconds){
					GameLog.LogError("WinWatchdogStub: timeout "+timepassed);
					TimedOut = true;		
					break;
				}
			}
			if (ResponseQueue.Count > 0){
				string line = ResponseQueue[0];
				ResponseQueue.RemoveAt(0);
				return line;
			}
			return string.Empty;
		}
		/// <summary>
		/// Field 0 of the decoded request names the handler and the rest are its arguments. The
		/// reply carries the handler's encoded outputs, e.g. '&gt;OK;a;b', or just '&gt;ERROR' when
		/// the handler returns false with no outputs.
		/// </summary>
		void ProcessMessages(){
			string request_line;
			
			bool msgprocessing = GetRequestNullBlocking(out request_line);
			if (!msgprocessing){
				return;
			}
	
			string[] procesedrequest;
			Decode2(out procesedrequest,request_line);
			System.Collections.Generic.List<string> out_o_param;
			System.Collections.Generic.List<string> all_procesedrequest = new System.Collections.Generic.List<string>(procesedrequest);
			string call_parameter = all_procesedrequest[0];
			all_procesedrequest.RemoveAt(0);
			bool result=CommandHandler.Dispatch(call_parameter,all_procesedrequest,out out_o_param);
			string readytosend;
			EncodeOut(out readytosend,out_o_param);
			if (!result){
				GameLog.LogError("command '"+call_parameter+"' failed, '" + readytosend+"'");
			}
			string sSendBack;
			if (result){
				sSendBack=">OK";	
			}else{
				sSendBack=">ERROR";
			}
			if (out_o_param.Count>0){
				sSendBack+=";"+readytosend;	
			}
			WriteLine(sSendBack);

		}

		/// <summary>
		/// Holds the text read after the last newline, so that a line split across ReadLine chunks
		/// is joined before it is queued.
		/// </summary>
		protected string PartialLine = string.Empty;
		
		/// <summary>
		/// GetBlockingData treats false as end of stream and stops waiting. Because it polls this
		/// method in a loop, the method should return promptly when no data is ready.
		/// </summary>
		protected abstract bool ReadLine(out string o_line);
		protected abstract bool WriteLine(string line);

		/// <summary>
		/// Carriage returns are dropped, and each newline completes one line.
		/// </summary>
		private bool ReadNonBlocking(){
			string readupto;
			if (!ReadLine(out readupto)){
				return false;
			}
			
			foreach (char ch in readupto) {
				if (ch == '\r') continue;
				if (ch == '\n')
				{
					ReceveData();
				}else
				{
					PartialLine += ch;
				}
			}
			return true;
		}

		/// <summary>
		/// An empty line is logged and dropped. Otherwise the first character routes the line:
		/// '&lt;' to ResponseQueue, '&gt;' to RequestQueue, and anything else is logged and
		/// discarded.
		/// </summary>
		void ReceveData(){
			if (PartialLine.Length <= 0)
			{
				GameLog.LogError("got empty line from server");
				return;
			}

			char first_character = PartialLine[0];
			if (first_character == '<')
			{
				ResponseQueue.Add(PartialLine.Substring(1));
			}else if (first_character == '>')
			{
				RequestQueue.Add(PartialLine.Substring(1));
			}else
			{
				GameLog.LogError("got line with wrong format " + PartialLine);
			}
			PartialLine = string.Empty;
		}
	}
}
