/*
 * Keeps one persistent TCP connection to the game server from a singleton that survives scene
 * loads. A write thread first connects, then sends queued action lines. A read thread queues each
 * incoming line. Update, on the main thread, drains those lines and checks each positive leading
 * id against the ids of sent messages in send order. It handles authentication and loading data,
 * and forwards gameplay actions to Game. Worker threads report failure only by setting the static
 * status, which Update turns into an exception, a shutdown through end, and a retry through init
 * while retriesLeft allows.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Server : MonoBehaviour {

#region ZONE FIELDS

	/// <summary>
	/// Set by Awake and cleared by forceDestroy; a second Awake while it is set throws.
	/// </summary>
	public static Server instance;
	
	public string host = "www.game.example";
	public int port = 6565;
	public int secondPort = 9339;
	public int maintenancePort = 6665;
	public string fallbackIP = "203.0.113.10", fallbackIPv6 = "2001:db8::10";
	
	public Config config;

	public LoadingData loadingData;

	//control vars
	public static bool isAuthenticated = false, isGameLoaded = false;
	/// <summary>
	/// Static, so it persists across Server instances. Each init decrements it, including the first
	/// one from Awake. Starting at 3, that allows three connection attempts before init stops at
	/// -1.
	/// </summary>
	public static int retriesLeft = 3;
	public static string storeData = null;

	public bool isConnected;

	private LoadingController loadingController;
	
    /// <summary>
    /// Incremented only on the write thread just before a line is written, so the first message
    /// sent carries id 1.
    /// </summary>
    private static int messageId = 0;

    //data vars
    private static List<string> actionsToSend = new List<string>();

	/// <summary>
	/// Raw lines appended by the read thread and removed from the front by getNewMessage, so they
	/// are handled in arrival order.
	/// </summary>
	private static List<string> actionsReceived = new List<string>();
	
	/// <summary>
	/// Remembers one sent message id and its send time, so Update can time out a reply that has
	/// waited more than 30 seconds.
	/// </summary>
	private class ActionTrace {
		public int id;
		public long seconds;
		public ActionTrace(int id) {
			this.id = id;
			this.seconds = NumberUtils.getUnixSeconds();
		}
    }
	/// <summary>
	/// Kept in send order; getNewMessage expects replies with positive ids to arrive in that same
	/// order.
	/// </summary>
	private static List<ActionTrace> actionsTrace = new List<ActionTrace>();
	
    /*
    0 	= Incorrect app version.
    1 	= Auth error
    2 	= Logged in successfully.
    3 	= First login
	4 	= Select account
    */
    public enum AUTH_RESPONSE {
        APP_VERSION_ERROR = 0,
        AUTHENTICATION_ERROR = 1,
        LOGGED = 2,
        SIGNED = 3,
		LIST = 4
    }
	
    // Status Responses
	public enum STATUS {
		REGULAR = 0,
		MAINTENANCE = 1,
		INTERNET_ERROR = 2,
		CONNECTION_ERROR = 3,
		AUTHENTICATION_ERROR = 4,
		VERSION_ERROR = 5,
		SOCKET_ERROR = 6,
		DISK_FULL = 7,
		OTHER_DEVICE_CONNECTED = 8,
		OTHER = 9
	}
	private enum STATUS_CODE {
		AVAILABLE = 1,
		MAINTENANCE = 2,
		UNAVAILABLE = 3
	}

	/// <summary>
	/// Cleared by end; both worker loops stop once it is false.
	/// </summary>
	private static bool runThreads;
	private static TcpClient socket;
	private static StreamWriter writer;
	private static StreamReader reader;
	
	/// <summary>
	/// AutoReset, so each Set wakes the write thread for exactly one pass over the queue. It is
	/// created on the write thread only after connect succeeds.
	/// </summary>
	private static EventWaitHandle writeThreadTrigger;
	private Thread writeThreadInstance, readThreadInstance;
	
    private static STATUS status = STATUS.REGULAR;
    /// <summary>
    /// Refreshed when the write thread sends; Update sends a PING once 30 seconds pass with nothing
    /// sent.
    /// </summary>
    private static long lastMessageSeconds;
    
	private static bool LOG_MESSAGES = false; 
	
    /// <summary>
    /// Lets the rejected duplicate's OnDestroy skip end, which would otherwise stop the threads and
    /// close the socket that the real instance shares through static fields.
    /// </summary>
    private bool secondInstance = false;

#endregion 
#region ZONE BASIC

    void Awake() {
        if (instance != null) {
            secondInstance = true;
            // secondInstance is set before throwing, so this object's OnDestroy leaves the shared
            // connection alone.
            throw new Exception("Two Server instances!");
        }
        DontDestroyOnLoad(gameObject);
        instance = this;
        config = new Config();
        init(true);
    }
    /// <summary>
    /// Resets all shared static state before a fresh attempt. The first call from Awake connects at
    /// once; later calls wait a couple of seconds via Invoke.
    /// </summary>
    private void init(bool fromAwake) {
        runThreads = true;
        isAuthenticated = isGameLoaded = false;
        lastMessageSeconds = NumberUtils.getUnixSeconds();
		loadingData = null;
		loadingController = null;

		//data vars
		socket = null;
		writer = null;
		reader = null;
        messageId = 0;
		actionsReceived.Clear();
		actionsTrace.Clear();
		actionsToSend.Clear();
		isConnected = false;

		// With retries used up, no thread is started, and status is pushed off REGULAR so that
		// callers see the connection as failed.
		if (--retriesLeft < 0) {
			if (status == STATUS.REGULAR) {
				status = STATUS.OTHER;
			}
			Debug.Log("No retries left");
			return;
		}

		if (fromAwake) {
			afterInit();
		} else {
			Invoke("afterInit", status == STATUS.INTERNET_ERROR ? 4 : 2); //2 = server down time between game switch
		}
    }
    private void afterInit() {
		// Status must be REGULAR before the thread starts, because the worker threads only record
		// an error while it is REGULAR. SetActive re-enables Update after the catch in Update
		// disabled it.
		status = STATUS.REGULAR;
		writeThreadInstance = new Thread(writeThread);
		writeThreadInstance.Start();
		gameObject.SetActive(true);
    }
    //usado na referencia do servidor, para o serverController poder reiniciar.
    public void forceDestroy() {
        // DestroyImmediate runs OnDestroy, and so end, right away; clearing instance afterwards
        // lets a new Server pass the check in Awake.
        DestroyImmediate(gameObject);
		try {
			if (socket != null) {
				socket.Close();
			}
		} catch (Exception) {
		}
		instance = null;
    }
    
    void OnDestroy() {
        if (secondInstance) {
            return;
        }
        end();
        Debug.Log("Server Destroyed");
    }
    
#endregion
#region ZONE UPDATE
    
    void Update() {
        try {
            bool stopReading = false;
            // Lines are processed until the queue is empty; stopReading is only set when an
            // unauthenticated connection receives something other than AUTHENTICATE.
            while (!stopReading && actionsReceived.Count > 0) {
                string[] message = this.getNewMessage();
				if (message == null) {
					return; //returned by sync, entra em lock para sinalizar ao writeThread para escutar mais 1x.
				}
                int actionId = int.Parse(message[1]);
                switch (actionId) {
                    // Replies to PING and SAVE only need their trace id consumed, which
                    // getNewMessage has already done.
                    case (int) ActionEnum.PING:
                    case (int) ActionEnum.SAVE:

                    break;
                    default:
                        if (isAuthenticated) {
                            // Until FINISH_LOADING marks the game loaded, loading replies are
                            // stored in loadingData; any other action falls through to the switch
                            // below.
                            if (isGameLoaded == false && this.parseLoadingAction(actionId, message)) {
                                continue;
                            }
							switch (actionId) {
								case (int) ActionEnum.EXIT:
									continue; // close window
								
								case (int) ActionEnum.TRAINNING:
								case (int) ActionEnum.ARMY_CONFIG:
								case (int) ActionEnum.ARMY_RENAME:
								case (int) ActionEnum.ARMY_MOVE:
								case (int) ActionEnum.HALL_OF_FAME:
								case (int) ActionEnum.CHAT:
								case (int) ActionEnum.BUILD:
								case (int) ActionEnum.UPGRADE:
								case (int) ActionEnum.MOVEMENT:
								case (int) ActionEnum.DEBRIS_RESEARCH:
								case (int) ActionEnum.SHIP_REPAIR:
								case (int) ActionEnum.BUY_SHIPS:
								case (int) ActionEnum.TECHNOLOGIES:
								case (int) ActionEnum.CAMPAIGN_ATTACK:
								case (int) ActionEnum.CREDIT:
								case (int) ActionEnum.REBORN:
								case (int) ActionEnum.CONQUEST_POINTS:
								case (int) ActionEnum.SPEND_CONQUEST_POINTS:
								case (int) ActionEnum.MY_BASE:
								case (int) ActionEnum.HARVEST_DEBRIS_DAILY:
								case (int) ActionEnum.SHIP_REFUND:
								case (int) ActionEnum.DESTROY_STRUCTURES:
								case (int) ActionEnum.REPEAT:
								case (int) ActionEnum.SEARCH_NEW_BASE:
								case (int) ActionEnum.RADAR_PING:
								case (int) ActionEnum.HANGAR_DISBAND:
								case (int) ActionEnum.MAINTENANCE:
								case (int) ActionEnum.ATTACK_ALLY:
								case (int) ActionEnum.CHAT_LOAD:
									if (Game.instance != null) {
										Game.instance.serverResponseManager.add(message);
									}
									break;

								case (int) ActionEnum.MAINTENANCE_WARN:
									if (Game.instance != null) {
										Game.instance.setMaintenanceLeft(int.Parse(message[2]));
									} else if (instance.loadingData != null) {
										instance.loadingData.maintenanceLeft = int.Parse(message[2]);
									}
									break;

								case (int) ActionEnum.UNDER_ATTACK:
									UnderAttack.finished = true;
									break;

								case (int) ActionEnum.RECONNECT:
									status = Server.STATUS.OTHER_DEVICE_CONNECTED;
									// Returning skips the status check this frame; on the next
									// frame the non-REGULAR status throws and shuts the connection
									// down.
									return;

								case (int) ActionEnum.ALLY:
								case (int) ActionEnum.ALLY_INVITE:
								case (int) ActionEnum.ALLY_ANSWER:
								case (int) ActionEnum.ALLY_INVITE_ERROR:
								case (int) ActionEnum.ALLY_EXPEL:
								case (int) ActionEnum.ALLY_DESIGNATE_NEW_LEADER:
								case (int) ActionEnum.ALLY_RESIGN:
								case (int) ActionEnum.ALLY_ANSWER_BROADCAST:
								case (int) ActionEnum.ALLY_EXCEPTION:
								case (int) ActionEnum.ALLY_PAY:
								case (int) ActionEnum.ALLY_BUILDINGS:
								case (int) ActionEnum.ALLY_AIDS:
								case (int) ActionEnum.ALLY_AID:
								case (int) ActionEnum.ALLY_DESIGNATE_LEADER:
								case (int) ActionEnum.ALLY_SET_RELATION:
								case (int) ActionEnum.ALLY_SPEND_RESOURCES:
								case (int) ActionEnum.ALLY_LEAVE:
								case (int) ActionEnum.ALLY_DESIGNATE_PERMISSION:
								case (int) ActionEnum.ALLY_REINFORCEMENTS_LIST:
								case (int) ActionEnum.ALLY_TEXT:
								case (int) ActionEnum.ALLY_WAR_DECLARATION:
								case (int) ActionEnum.ALLY_SET_COLORS:
								case (int) ActionEnum.ALLY_SET_IMAGE:
								case (int) ActionEnum.ALLY_SHIP_SHARE:
								case (int) ActionEnum.ALLY_CANCEL_INVITE:
								case (int) ActionEnum.ALLY_CONQUEST_POINTS:
								case (int) ActionEnum.ALLY_SET_COLONIZED_COORDS:
								case (int) ActionEnum.ALLY_TITLE:
								case (int) ActionEnum.ALLY_GIVE_BACK_SHIPS:
								case (int) ActionEnum.ALLY_DEVELOPMENT:
									// Alliance replies carry "1" in the third field; any other
									// value is treated as a desync and handled by the catch below.
									if (message[2] != "1") {
										throw new Exception("Out of sync: " + (ActionEnum) actionId);
									}
									break;
								
								case (int) ActionEnum.PING:  //just for retro campability
									break;
								
								default:
									Debug.Log("O que fazer com o q recebi? Action Id: " + actionId);
									break;
							}
                        } else {
                            if (actionId != (int) ActionEnum.AUTHENTICATE) {
                                status = STATUS.AUTHENTICATION_ERROR;
                                stopReading = true;
                                break;
                            }

                            // Fields are: auth response at 2, files version at 3, language id at
                            // 4; checkAuthentication reads user data from 5.
                            int index = 2;

                            AUTH_RESPONSE authResponse = (AUTH_RESPONSE) int.Parse(message[index++]);
                            if (authResponse == AUTH_RESPONSE.APP_VERSION_ERROR) {
                                status = STATUS.VERSION_ERROR;
                                break;
                            }
                            // The assignment stores the result in isAuthenticated. On a language
                            // change the new language is saved, this server is destroyed and scene
                            // 0 reloads. retriesLeft is bumped because the next Server's init
                            // decrements it again.
                            if (isAuthenticated = this.checkAuthentication(message)) {
                                this.checkFilesVersion(int.Parse(message[index++]));
                                if (!this.checkLanguage(int.Parse(message[index++]))) {
                                    this.forceDestroy();
                                    Server.retriesLeft++;
                                    SceneManager.LoadScene(0);
                                    return;
                                }
                            } else {
                                // getting account list while it's loading (before battle page battle)
                                if (authResponse == AUTH_RESPONSE.LIST) {
                                    break;
                                }
                                status = STATUS.AUTHENTICATION_ERROR;
                            }
                        }
                    break;
                }
            }
            // If the oldest unanswered message was sent more than 30 seconds ago, a timeout is
            // raised.
            lock (actionsTrace) {
                if (actionsTrace.Count > 0 && actionsTrace[0].seconds + 30L < NumberUtils.getUnixSeconds()) {
					Debug.Log("Passaram 30 segundos e continuo à espera de resposta a #" + actionsTrace[0].id);
                    throw new Exception("Timeout");
                }
            }

            if (status != STATUS.REGULAR) {
                throw new Exception("Server error :: " + status.ToString());
            }
            
            if (isConnected && lastMessageSeconds + 30L < NumberUtils.getUnixSeconds()) {
                Server.send(ActionEnum.PING);
            }
            
        } catch (Exception e) {
			// Any failure disables Update and stops the threads. On scene 0 with no Game, a
			// loading scene restarts the game. Otherwise init retries, and the loading screen
			// restarts or shows the status once retries are gone. Elsewhere the exception is
			// rethrown.
			Debug.Log("Server :: Exception received: " + e.ToString());
			if (ExceptionHandler.isDiskFull(e)) {
				status = STATUS.DISK_FULL;
			}
            gameObject.SetActive(false);
            this.end();
			if (Game.instance == null) {
				if (SceneManager.GetActiveScene().buildIndex == 0) {
					LoadingController lc = GameObject.Find("Controllers").GetComponent<LoadingController>();
					if (lc.isSceneLoading()) {
						if (status == STATUS.OTHER_DEVICE_CONNECTED) {
							// With zero left, the next init decrements to -1 and makes no new
							// connection.
							retriesLeft = 0;
						}
						Game.restart(0);
					} else {
						this.init(false);
						if (retriesLeft >= 0) {
							lc.restart();
						} else {
							lc.showServerStatus();
						}
					}
					return;
				}
			}
			throw e;
        }
    }
    
    /// <summary>
    /// LOGGED succeeds only if the id at field 5 equals the stored user id. SIGNED stores the new
    /// id and hash only when no id is stored yet. LIST saves the hash from field 3, passes the
    /// account data starting at field 4 to showAccounts, and returns false without resetting. Every
    /// other path clears the user id and last messages and saves the config.
    /// </summary>
    private bool checkAuthentication(string[] message) {
		AUTH_RESPONSE authResponse = (AUTH_RESPONSE) int.Parse(message[2]);
		int i = 5;  //pula o 4
		
        switch (authResponse) {
            case AUTH_RESPONSE.LOGGED: {
                    if (int.Parse(message[i]) == this.getUserId()) {
                        return true;
                    }
                }
                break;
                
            case AUTH_RESPONSE.SIGNED: {
                    int userId = int.Parse(message[i++]);
                    // caso o jogador tenha deletado os dados durante o processo de login.
                    if (this.getUserId() == 0 && userId != 0) {
                        string hash = message[i++];
                        config.setUser(userId, hash);
                        return true;
                    }
                }
                break;

			case AUTH_RESPONSE.LIST: {
					if (loadingController != null) {
						i -= 2; // subtrai o 5 e 4
						config.hash = message[i++]; // escreve o hash
						loadingController.showAccounts(message, i);
						return false;
                    }
				}
				break;
		}
        config.userId = 0;

        config.resetLastMessages();

        config.save();
        return false;
    }
    
    private bool checkFilesVersion(int filesVersion) {
        if (config.filesVersion == filesVersion) {
            return true;
        }
        // A mismatch stores version 0 rather than the server's number.
        config.setFilesVersion(0);
        return false;
    }
    
    private bool checkLanguage(int langId) {
        if (config.langId == langId) {
            return true;
        }
        // Returns false after saving the new language; Update then reloads the first scene.
        config.setLanguage(langId);
        return false;
    }
    
    private bool parseLoadingAction(int actionId, string[] elements) {
        // Called for every action received before loading completes, not only the loading ones
        // below.
        LoadingData.setReceivedAction();
        switch (actionId) {
            case (int) ActionEnum.REGION_INFO:
                this.loadingData.parseRegion(elements);
                return true;
            case (int) ActionEnum.BUILDING_INFO:
                this.loadingData.parseBuildings(elements);
                return true;
            case (int) ActionEnum.DEFENSE_INFO:
                this.loadingData.parseDefenses(elements);
                return true;
            case (int) ActionEnum.DEBRIS_INFO:
                this.loadingData.parseDebris(elements);
                return true;
            case (int) ActionEnum.TECHNOLOGY_INFO:
                this.loadingData.parseTechnologies(elements);
                return true;
            case (int) ActionEnum.MEDAL_INFO:
                this.loadingData.parseMotherShip(elements);
                return true;
            case (int) ActionEnum.SHIP_INFO:
                this.loadingData.parseShips(elements);
                return true;
            case (int) ActionEnum.CAMPAIGN_INFO:
                this.loadingData.parseCampaigns(elements);
                return true;
            case (int) ActionEnum.FINISH_LOADING:
                if (this.loadingData.markAsLoaded(elements)) {
					Server.isGameLoaded = true;
                    return true;
				} else {
					// A failed load sets MAINTENANCE, which the status check in Update turns into
					// an exception.
					status = STATUS.MAINTENANCE;
					return true; //faz o resto da mensagem ser ignorado.
				}
            default:
                return false;
        }
    }
    
    public void sendException(string exceptionString, string stackTrace) {
        // Newlines become "@n" and semicolons become commas, so the whole report travels as one
        // line and one field.
        string message = "Message: " + exceptionString + "@nStack Trace:@n" + stackTrace;
        message = message.Replace("\n", "@n").Replace(";", ",");
		Server.send(ActionEnum.EXCEPTION, message);
    }

#endregion
#region ZONE SERVER CONNECTION

    public static bool connected() {
        return socket != null && socket.Connected;
    }
    
    public void loadGame(bool isFromAttack) {
        Server.isGameLoaded = false;
        this.loadingData = new LoadingData(isFromAttack);
    }

	private void end() {
		// Safe to call twice; only the first call after init does any work.
		if (runThreads == false) {
			return;
		}
		
        runThreads = false;
		if (writeThreadTrigger != null) {
	        // Wakes the write thread so it sees runThreads false and leaves its loop.
	        writeThreadTrigger.Set();
		}
		writeThreadInstance = null;
		if (readThreadInstance != null) {
			// The read thread is blocked in ReadLine, so it is aborted rather than signalled;
			// readThread ignores the resulting abort.
			readThreadInstance.Abort();
		}
		if (reader != null) {
			reader.Close();
		}
		if (writer != null && writer.BaseStream != null && writer.BaseStream.CanWrite) {
			writer.Close();
		}
		if (socket != null) {
			socket.Close();
		}
	}
	
    //server dispara erro ao detectar erro de id ou timeout de mensagens recebidas
	private string[] getNewMessage() {
		string message;
        lock (actionsReceived) {
            if (actionsReceived.Count == 0) {
                return null;
            }
			message = actionsReceived[0];
			actionsReceived.RemoveAt(0);
        }
		
		string[] elements = message.Split(';');
		try {
			int msgId = int.Parse(elements[0]);
			if (msgId > 0) {
				lock (actionsTrace) {
					int currentId = actionsTrace[0].id;
					if (currentId != msgId) {
						this.gameObject.SetActive(false);
						throw new Exception("Id didn't match, id: " + actionsTrace[0].id + " - message received: " + message);
					}
					actionsTrace.RemoveAt(0);
				}
			}
		} catch (FormatException e) {
			Debug.LogError("Server :: getNewMessage :: e: " + e.ToString() + " - original message: " + message + " - isConnected: " + isConnected);
			if (socket != null) {
				Debug.LogError("Server :: getNewMessage :: socket: " + socket + " - isAvailable: " + socket.Available);
			}
			throw e;
		}
		return elements;
    }

    public static void debug(string message) {
        Server.send(ActionEnum.DEBUG, message);
    }
    
#endregion
#region ZONE SEND METHODS

	public static void send(ActionEnum actionEnum) {
		sendAction(getActionString(actionEnum, string.Empty));
	}
	
	public static void send(ActionEnum actionEnum, string message) {
	    sendAction(getActionString(actionEnum, message));
	}
	/// <summary>
	/// Values are joined with ';' in invariant culture, so send(a, 3, 1.5f) sends "3;1.5" whatever
	/// the device locale.
	/// </summary>
	public static void send(ActionEnum actionEnum, params object[] values) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < values.Length; i++) {
			if (i > 0) {
				sb.Append(";");
            }
			sb.Append(Convert.ToString(values[i], CultureInfo.InvariantCulture));
		}
	    send(actionEnum, sb.ToString());
	}

	/// <summary>
	/// Always includes a server time derived from secondsFromStart, whether or not the game is
	/// loaded.
	/// </summary>
	public static void sendWithTime(ActionEnum actionEnum, float secondsFromStart, string message) {
		sendAction(((int) actionEnum) + ";" + Game.getServerSeconds(secondsFromStart) + ";" + message);
	}
	public static void sendWithTime(ActionEnum actionEnum, float secondsFromStart, params object[] values) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < values.Length; i++) {
			if (i > 0) {
				sb.Append(";");
			}
			sb.Append(Convert.ToString(values[i], CultureInfo.InvariantCulture));
		}
		sendWithTime(actionEnum, secondsFromStart, sb.ToString());
	}
	
	private static void sendAction(string actionString) {
        lock (actionsToSend) {
            actionsToSend.Add(actionString);
            // Signalled inside the lock; the woken thread sends everything queued so far in one
            // flush.
            writeThreadTrigger.Set();
        }
    }
	
	// ACTION ENUM FORMAT: SERVER :: 						"actionId;time;otherDataHere"
	// ACTION ENUM FORMAT: SERVER :: 						"actionId;otherDataHere"
	// ACTION ENUM FORMAT: SERVER :: (ALREADY INIT) RESPONSE:   "id;actionId;otherDataHere"
    private static string getActionString(ActionEnum actionEnum, string message) {
	    string action = ((int) actionEnum) + string.Empty;
		if (actionNeedTime(actionEnum)) {
			action += ";" + Game.getServerSeconds();
		}
	    if (message != string.Empty) {
		    action += ";" + message;
	    }
		return action;
    }
    
    private static bool actionNeedTime(ActionEnum actionEnum) {
		// Before loading completes, no action carries a time field.
		if (!Server.isGameLoaded) {
			return false;
		}
        switch (actionEnum) {
			case ActionEnum.PING:
            case ActionEnum.SAVE:
            case ActionEnum.EXCEPTION:
                return false;
            default:
                return true;
        }
        
    }

#endregion
#region ZONE THREADS

    /// <summary>
    /// Connects on this thread so the main thread never waits on the network. The loop also ends
    /// when writeThreadInstance no longer refers to this thread, which happens after end or after a
    /// new thread starts. Both locks are held while each line is written and traced, so a trace
    /// entry exists for every message sent.
    /// </summary>
    private static void writeThread() {
        try {
            connect(instance.host, instance.port, instance.secondPort, instance.maintenancePort);
			
            writeThreadTrigger = new EventWaitHandle(false, EventResetMode.AutoReset);
			
			instance.isConnected = true;
	        while (runThreads && instance.writeThreadInstance == Thread.CurrentThread) {
	            lock (actionsToSend) {
	                lock (actionsTrace) {
	                    if (actionsToSend.Count > 0) {
	                        lastMessageSeconds = NumberUtils.getUnixSeconds();
	                        foreach (string message in actionsToSend) {
								writer.WriteLine((++messageId) + ";" + message);
								actionsTrace.Add(new ActionTrace(messageId));
								if (Server.LOG_MESSAGES) {
									Debug.Log("Sent #" + messageId + ": " + message);
                                }
	                        }
	                        writer.Flush();
	                        actionsToSend.Clear();
	                    }
	                }
	            }
	            writeThreadTrigger.WaitOne();
	        }
			return;
        } catch (Exception) {
			// Only the first failure reason is kept; for example, MAINTENANCE set by connect is
			// not overwritten.
			if (status == STATUS.REGULAR) {
				status = STATUS.SOCKET_ERROR;
			}
        } finally {
			if (Server.LOG_MESSAGES) {
				Debug.Log("writeThread :: Morri");
			}
        }
    }

    private static void readThread() {
		bool error = false;
		try {
			while (runThreads) {
				string message = reader.ReadLine();
				// A null line means the server closed the stream, which counts as an error.
				if (message == null) {
					error = true;
					break;
				}
				lock (actionsReceived) {
					actionsReceived.Add(message);
				}
				if (Server.LOG_MESSAGES) {
					Debug.Log("Got: " + message);
                }
			}
			return;
		} catch (IOException e) {
			// se for abort é erro de thread
			if (e.GetBaseException().GetType() != typeof(ThreadAbortException)) {
				error = true;
			}
			return;
		} catch (Exception) {
			error = true;
			return;
		} finally {
			if (error && status == STATUS.REGULAR) {
				status = STATUS.SOCKET_ERROR;
			}
			
			Debug.Log("readThread :: Morri");
		}
    }
    
#endregion

    /// <summary>
    /// Tries the main port, then the second one (logging that case). On success the reader and
    /// writer share the socket's stream and the read thread starts. Otherwise the maintenance port
    /// decides between MAINTENANCE and CONNECTION_ERROR before throwing to writeThread.
    /// </summary>
    private static void connect(string host, int port, int secondPort, int maintenancePort) {
		if (connect(host, port, false) || connect(host, secondPort, true)) {
	        writer = new StreamWriter(socket.GetStream());
	        reader = new StreamReader(socket.GetStream());
            instance.readThreadInstance = new Thread(readThread);
            instance.readThreadInstance.Start();
        } else {
            STATUS_CODE serverStatus = Server.getServerStatus(host, maintenancePort);
            socket = null;
            if (serverStatus == STATUS_CODE.MAINTENANCE) {
                status = STATUS.MAINTENANCE;
	            throw new Exception("Under maintenance.");
            }
            status = STATUS.CONNECTION_ERROR;
            throw new Exception("Failed to connect.");
        }
    }
    
    /// <summary>
    /// Reads one line, a number from 1 to 3, as the server's status code; the reader and socket are
    /// closed either way.
    /// </summary>
    private static STATUS_CODE getServerStatus(string host, int port) {
        if (connect(host, port, false)) {
	        StreamReader maintenanceReader = new StreamReader(socket.GetStream());
            try {
                return (STATUS_CODE) int.Parse(maintenanceReader.ReadLine());
            } finally {
                maintenanceReader.Close();
                socket.Close();
            }
        } else {
            return STATUS_CODE.UNAVAILABLE;
        }
    }
    
    /// <summary>
    /// Each fallback runs only if the previous one failed, and each replaces the static socket.
    /// Every attempt waits up to 4 seconds.
    /// </summary>
    private static bool connect(string host, int port, bool logPort) {
		return tryByDNS(host, port, logPort) ||
           tryByHost(host, port) ||
           tryByIP(host, instance.fallbackIP, port) ||
           tryByIP(host, instance.fallbackIPv6, port);
    }
    
    /// <summary>
    /// Tries each resolved address in order. A success on any address after the first, or on the
    /// second port, is reported through sendInfo. EndConnect surfaces a refused connection as an
    /// exception.
    /// </summary>
    private static bool tryByDNS(string host, int port, bool logPort) {
		IAsyncResult result = null;
		try {
			IPAddress[] ips = Dns.GetHostAddresses(host);
			int ipIndex = 0;
			foreach (IPAddress ip in ips) {
				socket = new TcpClient(ip.AddressFamily);
				result = socket.BeginConnect(ip, port, null, null);
				if (result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(4d), false)) {
					result.AsyncWaitHandle.Close();
					socket.EndConnect(result);
					if (ipIndex > 0) {
						sendInfo(host, port, "Connected on tryByDNS another ip: " + ip);
					} else if (logPort) {
						sendInfo(host, port, "Connected on tryByDNS on another port");
					}
					return true;
				}
				socket.Close();
				result.AsyncWaitHandle.Close();
				ipIndex++;
			}
			sendInfo(host, port, "Timeout on trybyDNS");
			return false;
		} catch (Exception e) {
			try {
				if (socket != null) {
					socket.Close();
                }
				if (result != null) {
					result.AsyncWaitHandle.Close();
                }
			} catch (Exception) {
			}
			sendInfo(host, port, "Exception on tryByDNS: " + e.ToString());
			return false;
		}
	}
	private static bool tryByHost(string host, int port) {
		IAsyncResult result = null;
        try {
            socket = new TcpClient();
			result = socket.BeginConnect(host, port, null, null);
			if (result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(4d), false)) {
				result.AsyncWaitHandle.Close();
				socket.EndConnect(result);
				sendInfo(host, port, "Connected with tryByHost");
                return true;
			}
			socket.Close();
			result.AsyncWaitHandle.Close();
			sendInfo(host, port, "Timeout on trybyHost");
			return false;
        } catch (Exception e) {
			try {
				if (socket != null) {
					socket.Close();
                }
				if (result != null) {
					result.AsyncWaitHandle.Close();
                }
			} catch (Exception) {
			}
			sendInfo(host, port, "Exception on tryByHost: " + e.ToString());
			return false;
        }
    }
	private static bool tryByIP(string host, string ip, int port) {
		IAsyncResult result = null;
        try {
            socket = new TcpClient(IPAddress.Parse(ip).AddressFamily);
			result = socket.BeginConnect(ip, port, null, null);
			if (result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(4d), false)) {
				result.AsyncWaitHandle.Close();
				socket.EndConnect(result);
				sendInfo(host, port, "Connected with tryByIP: " + ip);
                return true;
			}
			socket.Close();
			result.AsyncWaitHandle.Close();
			sendInfo(host, port, "Timeout on tryByIP: " + ip);
			return false;
        } catch (Exception e) {
			try {
				if (socket != null) {
					socket.Close();
                }
				if (result != null) {
					result.AsyncWaitHandle.Close();
                }
			} catch (Exception) {
			}
			sendInfo(host, port, "Exception on tryByIP: " + ip + " - e: " + e.ToString());
			return false;
        }
    }
    
    /// <summary>
    /// Reports a connection event with an HTTP GET to the host's error page. It runs synchronously
    /// on the calling thread and ignores every failure, including a failed DNS lookup.
    /// </summary>
    private static void sendInfo(string host, int port, string message) {
        StringBuilder ips = new StringBuilder().Append("ips: ");
		try {
			foreach (IPAddress ip in Dns.GetHostAddresses(host)) {
				ips.Append(ip).Append(";");
			}
		} catch {
		}
		try {
			string url = "http://" + host + "/site/error?v=" + Game.VERSION + "&u=" + (instance != null && instance.config != null ? instance.config.userId : 0) + "&m=Server :: connect :: " + message + " :: p:" + port + " - " + ips;
			var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			httpWebResponse.Close();
		} catch {
			
		}
	}

    public STATUS getStatus() {
        return Server.status;
    }
    public int getUserId() {
        return this.config.userId;
    }
    
    /// <summary>
    /// A new user without a controller sends only the version. With a controller it also sends
    /// language, acceptance time, current time, device fields and any storeData, and remembers the
    /// controller for a LIST reply. A known user sends version, id, hash and system language.
    /// </summary>
    public void sendAuthentication(LoadingController loadingController = null) {
		if (status != STATUS.REGULAR) {
            return;
        }
        if (this.config.isNewUser()) {
			if (loadingController == null) { //first request, without language and with timesmap
				Server.send(ActionEnum.AUTHENTICATE, Game.VERSION);
			} else {
				StringBuilder sb = new StringBuilder();
				sb.Append(Game.VERSION).Append(";");
				sb.Append(config.langId).Append(";");
				sb.Append(LoadingController.acceptSeconds).Append(";");
				sb.Append(NumberUtils.getUnixSeconds()).Append(";");
				sb.Append(escape(SystemInfo.deviceModel)).Append(";");
				sb.Append(escape(SystemInfo.deviceName)).Append(";");
                sb.Append(escape(SystemInfo.deviceUniqueIdentifier)).Append(";");
                sb.Append(escape(SystemInfo.operatingSystem)).Append(";");
                sb.Append(escape(Application.systemLanguage.ToString()));

				if (storeData != null && storeData != string.Empty) {
					sb.Append(";").Append(storeData);
				}
				
				this.loadingController = loadingController;
				Server.send(ActionEnum.AUTHENTICATE, sb.ToString());
			}
        } else {
			Server.send(ActionEnum.AUTHENTICATE, Game.VERSION, this.config.userId, this.config.hash, escape(Application.systemLanguage.ToString()));
			Debug.LogWarning(ExceptionHandler.getSignatureHash());
        }
    }
	
	private string escape(string str) {
		// Keeps a device string inside one field by turning ';' into ','.
		return str.Replace(';', ',');
	}
}
