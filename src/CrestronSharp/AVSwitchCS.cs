/*
 * Turns short text commands into JSON-RPC calls for a network of AV extenders, where inputs act as
 * transmitters and outputs as receivers, and sends those calls over HTTP through a
 * CustomMessageHandler. Initialise must run first, because it creates the HTTP client and the
 * message handler that every send uses. Connection changes come back through
 * ConnectionStateChanged, which reports to the SIMPL delegates and reinitialises the handler on
 * each connect. Command text can arrive in pieces through AddTobuffer, which keeps one buffer per
 * command type and passes it to a parser once it holds a ';'. Each parser acts on whole commands
 * and returns the unfinished tail, which becomes the new buffer. The parsers read InputDevices,
 * OutputDevices and VideoWalls and change group IDs and wall active flags in them in place, and
 * video wall replies restart a 2 s timer whose expiry resends the list of active walls.
 */
using System;
using Crestron.SimplSharp;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Janus.Debug;
using Janus.Comms;
using Janus.MessageHandler;
using Janus.Timer;
using Crestron.SimplSharp.CrestronSockets;
using Newtonsoft.Json;
using Encoding = System.Text.Encoding;
using Newtonsoft.Json.Linq;



namespace CrestronSharp
{

    public class AVSwitchCS
    {
        private const int CONNECT_TIMEOUT_TIME = 15000;

        public delegate void IntAndStringDelegate( ushort value, SimplSharpString str );
        public IntAndStringDelegate AliasExtractInDelegate         { get; set; }
        public IntAndStringDelegate AliasExtractOutDelegate       { get; set; }

        public delegate void IntParamDelegate( ushort value );
        /// <summary>
        /// Receives 1 when the handler reports CONNECTED and 0 when it reports DISCONNECTED,
        /// through SendConnStatus.
        /// </summary>
        public IntParamDelegate ConnectionStateDelegate { get; set; }

        public delegate void StringParamDelegate( SimplSharpString str );
        /// <summary>
        /// Receives the matching text, "CONNECTED" or "DISCONNECTED", at the same moments as
        /// ConnectionStateDelegate.
        /// </summary>
        public StringParamDelegate ConnectionStatusDelegate { get; set; }
        public StringParamDelegate ConfigurationStatusDelegate { get; set; }



        public delegate void TwoStringParamDelegate( SimplSharpString str1, SimplSharpString str2 );
        public TwoStringParamDelegate SwitchFeedbackDelegate { get; set; }
        public StringParamDelegate VideoSwitchFeedbackDelegate { get; set; }
   

        private Printer _debug;
        /// <summary>
        /// Created in Initialise; every JSON-RPC request in this class is sent through it.
        /// </summary>
        private CustomMessageHandler _msgHandler;
        private HTTPClient _httpClient;

        /// <summary>
        /// Keyed by input channel number; each record is read for "groupId", "macAddress" and
        /// "deviceName".
        /// </summary>
        public Dictionary<ushort, JToken> InputDevices { get; set; }
        /// <summary>
        /// Keyed by output channel number with the same fields as the inputs; a switch rewrites
        /// "groupId" here to match the chosen input.
        /// </summary>
        public Dictionary<ushort, JToken> OutputDevices { get; set; }
        /// <summary>
        /// Keyed by wall name; each record is read for "id", "layout.rows", "layout.columns" and
        /// "activeIndex", where only a value above 0 counts as active.
        /// </summary>
        public Dictionary<string, JToken> VideoWalls { get; set; }
        /// <summary>
        /// Holds partial "comb" text that has no ';' yet, so a command split over several calls is
        /// joined before parsing.
        /// </summary>
        string _combSwitchBuffer = "";
        /// <summary>
        /// Holds partial "vw" text for VideoWall in the same way.
        /// </summary>
        string _vwBuffer = "";
        /// <summary>
        /// Shared by "oneway" and every unrecognised type, so their fragments join into one stream.
        /// </summary>
        string _buffer = "";
        /// <summary>
        /// Kept so the same value can be passed to SetPollTime again after a disconnect.
        /// </summary>
        ushort _pollTime;

        /// <summary>
        /// The one pending video wall timer; vwCallback replaces it on every reply, and
        /// VWRespTimerOut ignores any timer that is no longer this one.
        /// </summary>
        AsyncTimer _vwRespTimer = null;

        public AVSwitchCS()
        {
            _debug = Manager.CreateSubSystem( "AVSwitchCS" );
            SendConnStatus( "DISCONNECTED", 0 );
        }


        /// <summary>
        /// An address that fails the format check returns before anything is created, which leaves
        /// _httpClient and _msgHandler unset.
        /// </summary>
        public void Initialise( string ipAddress, ushort port, ushort pollTime, string username, string password )
        {
            


            if ( !validateIPv4Address( ipAddress ) )
            {
                _debug.PrintLine( "CreateTCPConnection, Bad address passed as argument - " + ipAddress );
                return;
            }
            CrestronConsole.PrintLine( "CreateTCPConnection,  " + ipAddress + " port = " + port );
            _httpClient = new HTTPClient();
            _httpClient.Initialise( null );

            _msgHandler = new CustomMessageHandler( this, ipAddress, port, username, password );
            // Subscribing before OpenComms means a state change raised while the connection opens
            // still reaches ConnectionStateChanged.
            _msgHandler.onConnectStateChanged += new MessageHandlerBase.ConnectStateChangedEventHandler( ConnectionStateChanged );
            _msgHandler.Initialize( _httpClient );
            _msgHandler.OpenComms();

            _pollTime = pollTime;
            SetPollTime( pollTime );
          
        }


        private bool validateIPv4Address( string address )
        {
            Regex r = new Regex( @"^\d{1,3}(\.\d{1,3}){3}$" );
            Match m = r.Match( address );
            return m.Success;
        }

        /// <summary>
        /// Only logs the value; nothing is scheduled here.
        /// </summary>
        public void SetPollTime( ushort pollTime )
        {

            _debug.PrintLine( "SetPollTime, pollTime=" + pollTime );
        }

        public void SendHeartbeatEvent()
        {
           
        }

        /// <summary>
        /// States arrive as ints and are compared against ClientConnectState; any state other than
        /// CONNECTED or DISCONNECTED is only logged.
        /// </summary>
        private void ConnectionStateChanged( int newState, int oldState )
        {
            

            _debug.PrintLine( "OnConnectStateChanged, oldState=" + oldState + ", newState=" + newState );

            if ( newState == (int) ClientConnectState.CONNECTED )
            {
                _debug.PrintLine( "CONNECTED" );
                SendConnStatus( "CONNECTED", 1 );
                // Runs on every connect, including reconnects, so the handler is brought back to
                // its start state each time the link comes up.
                Reinitialise();

            }
            else if ( newState == (int) ClientConnectState.DISCONNECTED)
            {
                _debug.PrintLine( "DISCONNECTED" );
                SendConnStatus( "DISCONNECTED", 0 );
                SetPollTime( _pollTime );
                
            }
            
        }

        /// <summary>
        /// Each delegate is optional and is invoked only when SIMPL has assigned it.
        /// </summary>
        private void SendConnStatus( string connStatus, ushort connState )
        {
            if ( ConnectionStatusDelegate != null )
            {
                ConnectionStatusDelegate( connStatus );
            }

            if ( ConnectionStateDelegate != null )
            {
                ConnectionStateDelegate( connState );
            }
            
        }

        /// <summary>
        /// Forwards to the message handler, so it needs Initialise to have created one.
        /// </summary>
        public void Reinitialise()
        {
            
            _msgHandler.Reinitialise();
        }

        /// <summary>
        /// The type must match "comb" or "vw" exactly; any other type goes to OneWayCommand, and
        /// "oneway" differs only in also printing the buffer to the console. The string a parser
        /// returns replaces the buffer: with "vw enable A;vw dis" the first command runs and "vw
        /// dis" waits for the rest, while a parser that fails returns "" and so drops everything
        /// buffered.
        /// </summary>
        public void AddTobuffer(SimplSharpString cmd, SimplSharpString type)
        {
            string _cmd = cmd.ToString();            
            string _type = type.ToString();

            _debug.PrintLine("AddTobuffer " + _type + " " + _cmd);
            if (_type == "comb")
            {
                _combSwitchBuffer += _cmd;
                if (_combSwitchBuffer.Contains(";"))
                {
                    _combSwitchBuffer = ExtractInputAndOutputForSwitch(_combSwitchBuffer);
                }
            }
            else if (_type == "vw")
            {
                _vwBuffer += _cmd;
                if (_vwBuffer.Contains(";"))
                {
                    _vwBuffer = VideoWall(_vwBuffer);
                }
            }
            else if (_type == "oneway")
            {
               
                _buffer += _cmd;
                CrestronConsole.PrintLine(" onewayAddTobuffer " + _buffer);
                if (_buffer.Contains(";"))
                {
                    _buffer = OneWayCommand(_buffer);
                }
            }
            else
            {
                _buffer += _cmd;                
                if (_buffer.Contains(";"))
                {
                    _buffer = OneWayCommand(_buffer);                   
                }
            }
        }

        /// <summary>
        /// Each command has the form "[SW ]outputs=input", so "SW 1,2=3;" gives outputs 1 and 2 the
        /// groupId of input 3, with one SetExtenderGroupIdCommand request per known output. Unknown
        /// outputs are skipped without a message, and a command that fails to parse, such as one
        /// with no '=' or a non-numeric channel, ends in the catch, which returns "" and empties
        /// the buffer.
        /// </summary>
        public string ExtractInputAndOutputForSwitch(string buffer)
        {

            try
            {
                string sendCmd = "";
                string switchCommand = "";
                string desc = "";

                while (buffer.Contains(";"))
                {
                    int semicolonIndex = buffer.IndexOf(";"); //get the first occurence of complete command
                    switchCommand = buffer.Substring(0, semicolonIndex);
                    buffer = buffer.Substring(semicolonIndex + 1);

                     // Removes "SW " wherever it appears in the command, so commands work with or
                     // without the prefix.
                     if (switchCommand.Contains("SW "))
                         switchCommand = switchCommand.Replace("SW ", "");

                    // IndexOf gives -1 when there is no '=', and Substring then throws, which
                    // lands in the catch.
                    string chOutParam = switchCommand.Substring(0, switchCommand.IndexOf("="));//Get output channels
                    UInt16 chInParam = Convert.ToUInt16(switchCommand.Substring( switchCommand.IndexOf("=") + 1 )); //get input channel                
                    
                    string[] _arrChOutParam = chOutParam.Split(new[] { ',' });

                    // An unknown input stops parsing at once: the current command is dropped, and
                    // any later commands stay in the returned buffer until the next ';' arrives.
                    if (!InputDevices.ContainsKey(chInParam))
                        return buffer;

                    for (int i = 0; i < _arrChOutParam.Length; i++)
                    {
                        UInt16 _arrCh = (UInt16)Convert.ToInt16(_arrChOutParam[i]);

                        if (OutputDevices.ContainsKey(_arrCh))
                        {
                            // The local record is updated before sending, so later presets and
                            // wall builds read the new groupId without asking the device.
                            OutputDevices[_arrCh]["groupId"] = (int)InputDevices[chInParam]["groupId"];

                            desc = "{\"macAddress\": \"" + OutputDevices[_arrCh]["macAddress"] + "\"" + ",\"value\": " + InputDevices[chInParam]["groupId"] + "}";

                            sendCmd = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderGroupIdCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(sendCmd, sendCmd, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }

                    }

                    _debug.PrintLine("ExtractInputAndOutputForSwitch" + switchCommand);
                }

                return buffer;
            }
            catch (Exception e)
            {
                _debug.PrintLine("Caught exception in ExtractInputAndOutputForSwitch {0}", e.ToString());
                return "";
            }

        }

        /// <summary>
        /// Reads the body but does nothing with it beyond logging that a reply came.
        /// </summary>
        private void DefaultCallback(HTTPResp response)
        {
            _debug.PrintLine("Default callback");
            response.getBody();
        }

        /// <summary>
        /// Every video wall reply restarts a single 2 s timer. A "change" on a 2×2 wall sends four
        /// requests, so updateWallTimeout runs once, 2 s after the last of the four replies.
        /// </summary>
        private void vwCallback(HTTPResp response)
        {
            _debug.PrintLine("Videowall callback");
            response.getBody();
            if (_vwRespTimer != null)
            {
                _vwRespTimer.Stop();
            }

            _vwRespTimer = new AsyncTimer("Poll");
            _vwRespTimer.Callback = VWRespTimerOut;
            _vwRespTimer.CreateTimer(2000);
        }

        private void VWRespTimerOut(AsyncTimer firedBy)
        {
            _debug.PrintLine("VWRespTimerOut()");
            // Only the current timer acts. A timer that has been stopped and replaced does nothing
            // if it still fires.
            if (_vwRespTimer == firedBy)
            {
                _vwRespTimer.Stop();
                _vwRespTimer = null;
                updateWallTimeout();
            }
        }


        /// <summary>
        /// Sends the number as given; the value is not checked against stored presets.
        /// </summary>
        public void RecallPreset(int presetNum)
        {
            string desc = "\"value\": " + presetNum.ToString();
            string sendCmd = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetCurrentExtenderMapping\",\"params\": {" + desc + "}}";
            _msgHandler.SendMessage(sendCmd, sendCmd, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
        }

        /// <summary>
        /// outputs is a comma list such as "1,3". Each known output becomes one mapping entry built
        /// from its current local name, groupId and MAC, with deviceType fixed to "RX", all wrapped
        /// as [{"Index":n,"mappings":[...],"name":"Profile n"}]. A non-numeric entry throws and is
        /// only logged, so nothing is sent.
        /// </summary>
        public void storePreset(int presetNum, SimplSharpString outputs)
        {

            try
            {
                string allOutputs = outputs.ToString();

                string[] _arrOut;
                string desc = "[{\"Index\":" + presetNum.ToString() + ",\"mappings\":[";
                if ( allOutputs.Contains(",") )
                {
                     _arrOut = allOutputs.Split(new[] { ',' });
                }
                else
                {
                    _arrOut = new string[1];
                    _arrOut[0] = allOutputs;
                }
                _debug.PrintLine("ExtractInputAndOutputForSwitch sOutBuild " + _arrOut);

                foreach (string _str in _arrOut)
                {
                    UInt16 _arrCh = (UInt16)Convert.ToInt16(_str);
                    if (OutputDevices.ContainsKey(_arrCh))
                    {
                        desc = desc + "{\"deviceName\":\"" + OutputDevices[_arrCh]["deviceName"] + "\",";
                        desc = desc + "\"groupId\":" + OutputDevices[_arrCh]["groupId"] + ",";
                        desc = desc + "\"deviceType\":\"RX\",";
                        desc = desc + "\"macAddress\":\"" + OutputDevices[_arrCh]["macAddress"] + "\"},";
                    }
                    else
                        _debug.PrintLine("NO OUTPUT FOUND FOR " + _str + "IN DICTIONARY");

                }

                // Every mapping entry ends with a comma, and this removes the last character of
                // the text built so far.
                desc = desc.Substring(0, desc.Length - 1); //remove trailing comma
                desc = desc +  "],\"name\":\"Profile " + presetNum.ToString() + "\"}]";
                string sMsg = "{\"jsonrpc\":\"2.0\",\"id\":\"20\",\"method\":\"APIAutoAVSetting.SetExtenderMapping\",\"params\":" + desc + "}";
                _msgHandler.SendMessage(sMsg, sMsg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
            }
            catch (Exception e)
            {
                _debug.PrintLine("Caught exception in storePreset {0}", e.ToString());
            }


        }


        /// <summary>
        /// Each command is split on spaces. Word 1 is the verb, word 2 is the wall name, and word 0
        /// is not inspected. The verbs are "add name columns rows stretch outputs", "change name
        /// input", "enable name", "disable name" and "remove name"; any other verb is consumed with
        /// no action. An early return of "" drops whatever text remains.
        /// </summary>
        public string VideoWall(string inputBuffer)
        {

            try
            {
                string remainingData = inputBuffer;
                int semicolonIndex = remainingData.IndexOf(';');
                while (semicolonIndex != -1)
                {
                    string _cmd = remainingData.Substring(0, semicolonIndex);
                    remainingData = remainingData.Substring(semicolonIndex + 1);
                    _debug.PrintLine("vw data " + remainingData);
                    _debug.PrintLine("vw _cmd " + _cmd);
                    string[] _arrCmd = _cmd.Split(new[] { ' ' });


                    // For example, "vw add Lobby 2 1 0 5,6;" describes 2 columns and 1 row. Cells
                    // are filled row by row from the output list, so output 5 becomes cell 1 at
                    // row 1, column 1, and output 6 becomes cell 2 at row 1, column 2.
                    if (_arrCmd[1] == "add")
                    {
                        UInt16 _columns = (UInt16)Convert.ToInt16(_arrCmd[3]);
                        int _rows = Convert.ToInt16(_arrCmd[4]);
                        int _stretch = Convert.ToInt16(_arrCmd[5]);
                        string[] _arrChOutParam = _arrCmd[6].Split(new[] { ',' });
                        string _vwName = _arrCmd[2].Replace(" ", "");
                        UInt16 _cellIndex = 0;

                        UInt16 _outputIndex = 0;
                        // A name already in VideoWalls stops parsing and clears the buffer, so
                        // nothing after it runs.
                        if (VideoWalls.ContainsKey(_vwName))
                        {
                            _debug.PrintLine("Already has VideoWall : " + _vwName);
                            return "";
                        }

                        // The new wall's id is the current number of entries in VideoWalls, and it
                        // starts inactive with activeIndex -1. This branch does not add the wall
                        // to VideoWalls.
                        string _vwCfg = "{\"active\": false, \"activeIndex\": -1, \"id\": " + VideoWalls.Count + ",\"layout\": {\"columns\": " + _columns.ToString() + ",\"rows\": " + _rows.ToString() + "},\"name\": \"" + _vwName + "\",\"osd\": false,\"mapping\": [";
                        for (int _i = 1; _i <= _rows; _i++)
                        {
                            for (int _j = 1; _j <= _columns; _j++)
                            {
                                // With fewer outputs than rows × columns, the index runs past the
                                // end of the array and throws, which ends in the catch and returns
                                // "".
                                if (_arrChOutParam[_outputIndex] != null)
                                {

                                    UInt16 _out = (UInt16)Convert.ToInt16(_arrChOutParam[_outputIndex]);

                                    if (OutputDevices.ContainsKey(_out))
                                    {
                                        _cellIndex++;
                                        // txName is the input that feeds the output now, the one
                                        // whose groupId the cell takes.
                                        JToken _tx = InputDevices.Values.FirstOrDefault(_input => (int)_input["groupId"] == (int)OutputDevices[_out]["groupId"]);
                                        // When no input shares the output's groupId, txName is
                                        // written as an empty string.
                                        _vwCfg = _vwCfg + "{ \"index\": " + _cellIndex + ",\"rxName\": \"" + OutputDevices[_out]["deviceName"] + "\",\"txName\": \"" + (_tx != null ? _tx["deviceName"] : "") + "\",\"column\": " + _j.ToString() + ",\"row\": " + _i.ToString() + ",\"groupId\": " + OutputDevices[_out]["groupId"] + ",\"adjustment\": { \"up\": 0, \"down\": 0, \"right\": 0, \"left\": 0, \"hScale\": 0, \"vScale\": 0 },\"pos\": { \"alignment\": \"topLeft\", \"offsetX\": 0, \"offsetY\": 0, \"height\": 0, \"width\": 0}},";
                                    }
                                    else
                                    {
                                        _debug.PrintLine("NO KEY FOUND");
                                        return "";
                                    }
                                }
                                else
                                {
                                    _debug.PrintLine("NO OUTPUT");
                                    return "";
                                }
                                _outputIndex++;
                            }

                        }
                        // Drops the comma after the last cell before closing the mapping array and
                        // the object.
                        _vwCfg = _vwCfg.Substring(0, _vwCfg.Length - 1);
                        _vwCfg = _vwCfg + "]}";



                        string sbuild = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.AddExtenderVideoWallConfig\",\"params\": " + _vwCfg + "}";
                        // The reply goes to vwCallback, so it restarts the wall timer.
                        _msgHandler.SendMessage(sbuild, sbuild, new CustomMessageHandler.HttpResponseCallback(vwCallback));
                    }
                    else if ( _arrCmd[1] == "change")
                    {
                        // For example, "vw change Lobby 3;" gives every cell of Lobby the name and
                        // groupId of input 3. The rows and columns come from the stored wall
                        // record, and one request is sent per cell.
                        string _vwName = _arrCmd[2].Replace(" ", "");
                        UInt16 _in = Convert.ToUInt16( _arrCmd[3] );
                        if (!InputDevices.ContainsKey(_in))
                        {
                             _debug.PrintLine("NO INPUT");
                            return "";
                        }

                        if (!VideoWalls.ContainsKey(_vwName))
                        {
                            _debug.PrintLine("NO VIDEOWALL");
                            return "";
                        }

                        int _rows = (int)VideoWalls[_vwName]["layout"]["rows"];
                        int _columns = (int)VideoWalls[_vwName]["layout"]["columns"];
                        string _txName = (string)InputDevices[_in]["deviceName"];
                        int _groupId = (int)InputDevices[_in]["groupId"];



                        for (int _i = 1; _i <= _rows; _i++)
                        {
                            for (int _j = 1; _j <= _columns; _j++)
                            {
                                string desc = "{\"id\": " + VideoWalls[_vwName]["id"] + ",\"row\": " + _i + ",\"column\": " + _j + ", \"txName\": \"" + _txName + "\",\"groupId\": " + _groupId + "}";
                                string _msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.UpdateExtenderVideoWallTxSetting\",\"params\": " + desc + "}";
                                _msgHandler.SendMessage(_msg, _msg, new CustomMessageHandler.HttpResponseCallback(vwCallback));
                            }
                        }

                    }
                    else if ( _arrCmd[1] == "disable")
                    {
                        if (VideoWalls.ContainsKey(_arrCmd[2]))
                        {
                            VideoWalls[_arrCmd[2]]["activeIndex"] = -1;
                        }
                        VideoWallSendEnable("");

                    }
                    else if (_arrCmd[1] == "enable")
                    {
                        // Setting 1 makes VideoWallSendEnable count this wall as active, since it
                        // includes only values above 0.
                        if (VideoWalls.ContainsKey(_arrCmd[2]))
                        {
                            VideoWalls[_arrCmd[2]]["activeIndex"] = 1;
                        }
                        VideoWallSendEnable("");
                    }
                    else if (_arrCmd[1] == "remove")
                    {
                        // The wall is marked inactive, and the reduced active list is sent before
                        // the delete request. The entry itself stays in VideoWalls.
                        string _vwName = _arrCmd[2].Replace(" ", "");
                        if (!VideoWalls.ContainsKey(_vwName))
                        {
                            _debug.PrintLine("NO VIDEOWALL");
                            return "";
                        }

                        // The delete takes the bare wall name as a JSON string for its params.
                        string desc = "\"" + _vwName + "\"";
                        string _msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.DeleteExtenderVideoWallConfig\",\"params\": " +  desc + "}";
                        VideoWalls[_vwName]["activeIndex"] = -1;
                        VideoWallSendEnable("");
                        _msgHandler.SendMessage(_msg, _msg, new CustomMessageHandler.HttpResponseCallback(vwCallback));
                    }
                        _debug.PrintLine("semicolonIndex " + semicolonIndex);
                    semicolonIndex = remainingData.IndexOf(';'); //get the next occurence of a semicolon
                }
                return remainingData;
            }
            catch (Exception e)
            {
                _debug.PrintLine("Caught exception in VideoWall {0}", e.ToString());
                return "";
            }  

        }

        /// <summary>
        /// Detaches each wall's JToken from its parent, if it still has one, then sends the walls
        /// that are active, as VideoWallSendEnable picks them. The dictionary entries themselves
        /// stay in place.
        /// </summary>
        private void updateWallTimeout()
        {
            if (VideoWalls.Count > 0)
            {
                foreach (string _vw in VideoWalls.Keys)
                {
                    // JToken.Remove throws when the token has no parent, so only attached tokens
                    // are detached.
                    if (VideoWalls[_vw].Parent != null)
                        VideoWalls[_vw].Remove();
                }
            }

            VideoWallSendEnable("");
        }

        /// <summary>
        /// A non-empty addParam makes desc at least two characters long, so the dictionary is
        /// skipped and addParam is sent as given. With "", every wall with activeIndex above 0 is
        /// listed. For walls A at 1 and B at -1, desc grows to [\"A\", and is trimmed and closed to
        /// ["A"].
        /// </summary>
        private void VideoWallSendEnable(string addParam)
        {
            string desc = "[" + addParam;

            if (desc.Length < 2)
            {
                foreach(string _vw in VideoWalls.Keys)
                {
                    int _activeIndex = (int)VideoWalls[_vw]["activeIndex"];
                    if (_activeIndex > 0)
                        desc = desc + "\"" + _vw + "\"" + ",";
                }
            }


            // With no active walls, desc is still "[", and the request sends [""].
            if (desc.Length < 2)
                desc = "[\"\"]";
            else
                desc = desc.Substring(0, desc.Length - 1) + "]";

            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetActiveVideoWallConfig\",\"params\": " + desc + "}";
            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
        }

        /// <summary>
        /// The verbs are rebootTX n, rebootRX n, rebootAll, resetTX n, resetRX n, resetAll, muteTX
        /// value n and muteRX value n. TX numbers index InputDevices and RX numbers index
        /// OutputDevices. Unknown numbers and unknown verbs are consumed without sending anything,
        /// and a parse failure returns "", which empties the buffer.
        /// </summary>
        public string OneWayCommand(string inputBuffer)
        {
            string remainingData;
            int semicolonIndex;
            string _cmd;
            string[] input;

            try
            {
                remainingData = inputBuffer;
                semicolonIndex = remainingData.IndexOf(';');
                while (semicolonIndex != -1)
                {
                    _cmd = remainingData.Substring(0, semicolonIndex);
                    remainingData = remainingData.Substring(semicolonIndex + 1);
                    _debug.PrintLine("oneway data " + remainingData);
                    _debug.PrintLine("oneway _cmd " + _cmd);
                    input = _cmd.Split(new[] { ' ' });

                    if (input[0] == "rebootTX")
                    {

                        UInt16 _txRebootNo = Convert.ToUInt16(input[1]);
                        if (InputDevices.ContainsKey(_txRebootNo))
                        {
                            string desc = "{\"macAddress\": \"" + InputDevices[_txRebootNo]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderRebootCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "rebootRX")
                    {
                        UInt16 _rxRebootNo = Convert.ToUInt16(input[1]);
                        if (OutputDevices.ContainsKey(_rxRebootNo))
                        {
                            string desc = "{\"macAddress\": \"" + OutputDevices[_rxRebootNo]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderRebootCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "rebootAll")
                    {
                        // Sends one reboot request per device, all outputs first and then all
                        // inputs.
                        foreach (UInt16 _rxReboot in OutputDevices.Keys)
                        {
                            string desc = "{\"macAddress\": \"" + OutputDevices[_rxReboot]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderRebootCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                        foreach (UInt16 _txReboot in InputDevices.Keys)
                        {
                            string desc = "{\"macAddress\": \"" + InputDevices[_txReboot]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderRebootCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "resetTX")
                    {
                        UInt16 _txFuncReset = Convert.ToUInt16(input[1]);
                        if (InputDevices.ContainsKey(_txFuncReset))
                        {
                            string desc = "{\"macAddress\": \"" + InputDevices[_txFuncReset]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderFactoryResetCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));

                        }
                    }
                    else if (input[0] == "resetRX")
                    {
                        UInt16 _rxFuncReset = Convert.ToUInt16(input[1]);
                        if (OutputDevices.ContainsKey(_rxFuncReset))
                        {
                            string desc = "{\"macAddress\": \"" + OutputDevices[_rxFuncReset]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderFactoryResetCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "resetAll")
                    {
                        // Sends one factory reset request per device, in the same order: all
                        // outputs, then all inputs.
                        foreach (UInt16 _rxReset in OutputDevices.Keys)
                        {
                            string desc = "{\"macAddress\": \"" + OutputDevices[_rxReset]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderFactoryResetCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                        foreach (UInt16 _txReset in InputDevices.Keys)
                        {
                            string desc = "{\"macAddress\": \"" + InputDevices[_txReset]["macAddress"] + "\"}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderFactoryResetCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "muteTX")
                    {
                        // Here the value comes before the device, so "muteTX 1 4;" sends value 1
                        // for input 4. The value is placed into the JSON exactly as typed.
                        UInt16 _txMuteDev = Convert.ToUInt16(input[2]);
                        if (InputDevices.ContainsKey(_txMuteDev))
                        {
                            string desc = "{\"value\": " + input[1] + ",\"macAddress\": \"" + InputDevices[_txMuteDev]["macAddress"] + "\"" + "}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderHDMIMuteCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }
                    else if (input[0] == "muteRX")
                    {
                        UInt16 _rxMuteDev = Convert.ToUInt16(input[2]);
                        if (OutputDevices.ContainsKey(_rxMuteDev))
                        {
                            string desc = "{\"value\": " + input[1] + ",\"macAddress\": \"" + OutputDevices[_rxMuteDev]["macAddress"] + "\"" + "}";
                            string msg = "{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.SetExtenderHDMIMuteCommand\",\"params\": " + desc + "}";
                            _msgHandler.SendMessage(msg, msg, new CustomMessageHandler.HttpResponseCallback(DefaultCallback));
                        }
                    }

                    _debug.PrintLine("semicolonIndex " + semicolonIndex);
                    semicolonIndex = remainingData.IndexOf(';'); //get the next occurence of a semicolon
                }

                return remainingData;

            }
            catch (Exception e)
            {
                _debug.PrintLine("Caught exception in OneWayCommand {0}", e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Only commands whose first word is "debug" are acted on, and the whole split word array
        /// is passed to Manager.ConsoleCommand; anything else is ignored.
        /// </summary>
        public void ConsoleCommand(string command)
        {
            if (command == null)
            {
                return;
            }
            string[] cmd = command.Split(new Char[] { ' ' });
            if (cmd[0] == "debug")
            {
                Manager.ConsoleCommand(cmd);
            }


        }

        public void OnOperational()
        {
          
        }

    }


}
