using UnityEngine;
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO; // Para StreamReader/Writer
using System.Collections.Generic; // Para Dictionary
using TMPro; // Se quiser exibir ID na UI
using System.Diagnostics; // Para Stopwatch (timeout)
using System.Web; // Para HttpUtility.ParseQueryString
using Debug = UnityEngine.Debug; // Debug da Unity, não o de System.Diagnostics

/// <summary>
/// Bridges HTTP requests from a background thread to PortManager calls, which run only on the Unity
/// main thread through a queue drained in Update.
/// </summary>
public class PythonInterfaceServer : MonoBehaviour
{
    [Tooltip("Porta para o servidor HTTP escutar.")]
    public int serverPort = 8088;

    // Fila thread-safe para ações do Unity
    private static readonly Queue<Action> mainThreadActions = new Queue<Action>();
    // Dicionario para guardar respostas thread-safe entre a thread HTTP e a main thread
    private static readonly Dictionary<Guid, object> pendingResponses = new Dictionary<Guid, object>();
    /// <summary>
    /// Guards pendingResponses, which both the listener thread and the main thread read and write.
    /// </summary>
    private static readonly object responseLock = new object(); // Lock para o dicionário


    private HttpListener listener;
    private Thread listenerThread;
    private PortManager portManager;

    void Start()
    {
        // Encontra o PortManager na cena
        portManager = FindAnyObjectByType<PortManager>();
        // Without a PortManager every route would fail, so the component disables itself before it
        // starts listening.
        if (portManager == null)
        {
            Debug.LogError("[PythonInterfaceServer] PortManager não encontrado na cena! Desabilitando servidor.");
            this.enabled = false;
            return;
        }

        // --- Inicia o Servidor HTTP em uma Thread separada ---
        listener = new HttpListener();
        // IMPORTANTE: HttpListener pode precisar de permissão de administrador em algumas plataformas/configurações para 'localhost' ou '+'.
        string prefix = $"http://localhost:{serverPort}/";
        try {
            // Only localhost is registered, so clients must use that host name and this port.
            listener.Prefixes.Add(prefix);
        } catch (Exception ex) {
            Debug.LogError($"[PythonInterfaceServer] Erro ao adicionar prefixo '{prefix}': {ex.Message}. Tente rodar Unity como administrador ou use uma porta diferente.");
            this.enabled = false; // Desabilita se não conseguir escutar
            return;
        }

        listenerThread = new Thread(StartServer);
        // A background thread does not keep the process alive when the game exits.
        listenerThread.IsBackground = true; // Fecha a thread quando o jogo fecha
        listenerThread.Start();
        Debug.Log($"[PythonInterfaceServer] Servidor HTTP iniciado. Escutando em {prefix}");
        
        
    }

    
    /// <summary>
    /// The queue lock is held while actions run, so QueueToMainThread calls from other threads
    /// block until the whole batch has finished.
    /// </summary>
    void Update()
    {
        // Executa ações pendentes na thread principal do Unity
        lock (mainThreadActions)
        {
            // An action that queues another action makes that one run in this same frame, because
            // the lock is reentrant and the loop rechecks Count.
            while (mainThreadActions.Count > 0)
            {
                Action action = mainThreadActions.Dequeue();
                action.Invoke(); // Executa a ação na thread principal
            }
        }
    }

    // --- Lógica do Servidor HTTP ---

    private void StartServer()
    {
        try {
        listener.Start();
        Debug.Log("[PythonInterfaceServer] Loop do listener iniciado.");
        // Requests are handled one at a time, and each can hold this loop for up to 2 s while it
        // waits on the main thread.
        while (listener.IsListening)
        {
            try
            {
                HttpListenerContext context = listener.GetContext();
                ProcessRequest(context);
            }
            catch (HttpListenerException ex) {
                 // Se o listener foi parado pelo OnDestroy/OnApplicationQuit, GetContext() lança HttpListenerException.
                 if (listener.IsListening) {
                     Debug.LogWarning($"[PythonInterfaceServer] HttpListenerException (listener ainda ativo): {ex.Message}");
                 } else {
                     Debug.Log("[PythonInterfaceServer] HttpListenerException (listener parado, normal).");
                 }
                 // Any HttpListenerException ends the loop, even while the listener is still
                 // active, so no further requests are served after it.
                 break; // Sai do loop while quando o listener para
            }
             catch (ObjectDisposedException) {
                 Debug.Log("[PythonInterfaceServer] HttpListener foi disposed, encerrando thread.");
                 break; // Sai se o objeto foi disposed
            }
            catch (Exception ex) {
                // Loga outros erros sem necessariamente parar o listener (pode ser um erro de processamento de um request específico)
                Debug.LogError($"[PythonInterfaceServer] Erro ao processar requisição: {ex}");
            }
        }
        }
        catch (Exception ex) {
            Debug.LogError($"[PythonInterfaceServer] Erro crítico no StartServer: {ex}");
        }
        finally {
             // Garante que o listener seja parado ao sair do loop ou em caso de erro
             if (listener != null && listener.IsListening) {
                listener.Stop();
             }
             Debug.Log("[PythonInterfaceServer] Loop do listener encerrado.");
        }
    }

    private void ProcessRequest(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        string responseString = "ERROR: Rota inválida ou método não suportado.";
        int statusCode = (int)HttpStatusCode.NotFound;

        // Routes are matched in lowercase, so "/Ping" and "/ping" are the same route; parameter
        // values keep their case.
        string path = request.Url.AbsolutePath.ToLower(); // Ignora case da URL
        string method = request.HttpMethod.ToUpper();

        string nameParam;

        // Adiciona cabeçalhos CORS para permitir requisições de outros domínios (útil para scripts locais)
        response.AddHeader("Access-Control-Allow-Origin", "*");

        // Methods other than GET and OPTIONS keep the 404 defaults above.
        if (method == "GET")
        {
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(request.Url.Query);
            nameParam = queryParams["name"];
            string valueParam = queryParams["value"]; // Lê parâmetro 'value'

            // --- Validação inicial ---
            if (string.IsNullOrEmpty(nameParam) && path != "/ping") { // Ping não precisa de 'name'
                 responseString = "ERROR: Parâmetro 'name' é obrigatório.";
                 statusCode = (int)HttpStatusCode.BadRequest;
            }
            // --- Roteamento ---
            else
            {
                switch (path)
                {
                    case "/set_actuator":
                        if (!string.IsNullOrEmpty(valueParam)) // Certifica que 'value' foi passado
                        {
                            // Tenta converter o valor para bool (aceita "0", "1", "true", "false" case-insensitive)
                            if (valueParam == "0" || valueParam == "1" || valueParam.ToLower() == "true" || valueParam.ToLower() == "false")
                            {
                                // "1" or "true" in any casing gives true; "0" or "false" gives
                                // false.
                                bool desiredState = (valueParam == "1" || valueParam.ToLower() == "true");
                                // --- Execução na Thread Principal ---
                                Guid reqId = DispatchToMainThreadAndWait(() =>
                                {
                                    // Chama o método do PortManager
                                    portManager.SetActuatorValue(nameParam, desiredState); // Usa o valor de 'desiredState'
                                    return $"OK: Atuador {nameParam} setado para {desiredState}";
                                });
                                // A null result means a timeout or an exception on the main
                                // thread; it becomes an error string, which the StartsWith check
                                // maps to 500.
                                responseString = GetPendingResponse(reqId, 2000) as string ?? $"ERROR: Falha ao setar atuador {nameParam}"; // Espera resposta
                                statusCode = responseString.StartsWith("OK") ? (int)HttpStatusCode.OK : (int)HttpStatusCode.InternalServerError;
                            }
                             else
                            {
                                responseString = "ERROR: Parâmetros 'name' e 'value' (0/1 ou true/false) são obrigatórios para /set_actuator.";
                                statusCode = (int)HttpStatusCode.BadRequest;
                            }
                        }
                        else
                        {
                             responseString = "ERROR: Parâmetros 'name' e 'value' (0/1 ou true/false) são obrigatórios para /set_actuator.";
                             statusCode = (int)HttpStatusCode.BadRequest;
                        }
                        break;

                    case "/get_actuator":
                        // --- Execução na Thread Principal ---
                        Guid reqIdGetAct = DispatchToMainThreadAndWait(() =>
                        {
                             // Chama o método do PortManager
                            return portManager.GetActuatorValue(nameParam);
                        });
                         // Null covers both a timeout and an exception on the main thread, and
                         // both are reported as 404.
                         object resultGetAct = GetPendingResponse(reqIdGetAct, 2000); // Espera resposta por até 2s
                         if (resultGetAct != null) {
                            // true is sent as "VALUE:1" and false as "VALUE:0".
                            responseString = $"VALUE:{((bool)resultGetAct ? 1 : 0)}"; // Formato simples
                            statusCode = (int)HttpStatusCode.OK;
                        } else {
                             responseString = $"ERROR: Atuador '{nameParam}' não encontrado ou falha ao ler.";
                            statusCode = (int)HttpStatusCode.NotFound;
                        }
                        break;

                    case "/get_sensor":
                         // --- Execução na Thread Principal ---
                         Guid reqIdGetSen = DispatchToMainThreadAndWait(() =>
                        {
                             // Chama o método do PortManager
                            return portManager.GetSensorValue(nameParam);
                        });
                         object resultGetSen = GetPendingResponse(reqIdGetSen, 2000); // Espera resposta
                        if (resultGetSen != null) {
                            responseString = $"VALUE:{((bool)resultGetSen ? 1 : 0)}"; // Formato simples
                            statusCode = (int)HttpStatusCode.OK;
                        } else {
                            responseString = $"ERROR: Sensor '{nameParam}' não encontrado ou falha ao ler.";
                            statusCode = (int)HttpStatusCode.NotFound;
                        }
                        break;

                    case "/ping": // Rota simples para testar conectividade
                        responseString = "PONG";
                         statusCode = (int)HttpStatusCode.OK;
                         break;


                    default:
                         responseString = $"ERROR: Rota desconhecida '{path}'.";
                         statusCode = (int)HttpStatusCode.NotFound;
                        break;
                }
            }

        }
         else if (method == "OPTIONS")
        {
             // Responde a requisições OPTIONS (preflight do CORS)
             response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
             // Preflight replies carry no body and use 204.
             response.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS"); // Adiciona POST em métodos permitidos
             statusCode = (int)HttpStatusCode.NoContent; // Status para OPTIONS bem-sucedido
             responseString = "";
        }


        // Envia a resposta
        byte[] buffer = Encoding.UTF8.GetBytes(responseString);
        response.StatusCode = statusCode;
        // The length must be set before the output stream is written.
        response.ContentLength64 = buffer.Length;
        response.ContentType = "text/plain";
        try
        {
            using (Stream output = response.OutputStream) {
                output.Write(buffer, 0, buffer.Length);
            }
        }
        catch (Exception ex) {
             Debug.LogError($"[PythonInterfaceServer] Erro ao enviar resposta: {ex.Message}");
        }
        finally {
            // Runs even when writing fails, so the connection is always released.
            response.Close(); // Fecha a conexão com o cliente
        }
    }


    // Adiciona uma ação futura a ser executada assincronamente na thread principal
    private Guid DispatchToMainThreadAndWait(Func<object> actionToExecute)
    {
        // The null entry marks the request as pending. GetPendingResponse treats null as not
        // ready, so a callback that returns null is never picked up and ends on the timeout path.
        Guid requestId = Guid.NewGuid();

        // Inicia a entrada no dicionário de respostas pendentes
        lock(responseLock) {
             pendingResponses[requestId] = null; // Marca como pendente
        }


        QueueToMainThread(() =>
        {
            object result = null;
            try
            {
                result = actionToExecute(); // Executa a ação lógica do Unity
            }
            catch (Exception ex) {
                 Debug.LogError($"[PythonInterfaceServer] Erro ao executar ação na thread principal: {ex}");
                 // The exception is stored wrapped so it counts as a non-null result;
                 // GetPendingResponse logs it and returns null.
                 result = new Exception($"Erro na thread principal: {ex.Message}"); // Guarda a exceção para retorno
            }

            // Armazena a resposta no dicionário thread-safe
            lock(responseLock) {
                pendingResponses[requestId] = result;
            }
        });

         return requestId; // Retorna o ID para buscar a resposta depois
    }

    // Tenta buscar a resposta para um ID com timeout (usado pela thread HTTP)
    private object GetPendingResponse(Guid requestId, int timeoutMilliseconds = 2000)
    {
         // Polls every 15 ms; with the 2000 ms timeout that is about 133 checks.
         Stopwatch sw = Stopwatch.StartNew();
         while (sw.ElapsedMilliseconds < timeoutMilliseconds) {
             lock(responseLock) {
                 if (pendingResponses.ContainsKey(requestId) && pendingResponses[requestId] != null) {
                     object result = pendingResponses[requestId];
                     // Each result is read once and its entry is removed here.
                     pendingResponses.Remove(requestId); // Remove após buscar
                     if (result is Exception exResult) {
                         Debug.LogError($"[PythonInterfaceServer] Erro retornado da thread principal: {exResult.Message}");
                         return null; // Indica falha na execução da ação
                     }
                     return result; // Retorna o resultado esperado
                 }
             }
             // Sleeping outside the lock lets the main thread store its result between polls.
             Thread.Sleep(15); // Pequena pausa enquanto espera a thread principal processar
         }

         Debug.LogWarning($"[PythonInterfaceServer] Timeout esperando resposta para {requestId}");
         lock(responseLock) {
             pendingResponses.Remove(requestId); // Limpa a pendência após timeout
         }
         return null; // Indica que a operação demorou demais
    }

    // --- Método Público Estático para Colocar Ações na Fila da Main Thread ---
    public static void QueueToMainThread(Action action)
    {
         // Null actions are dropped, so Update never invokes null.
         if(action == null) return;
         lock(mainThreadActions)
         {
             mainThreadActions.Enqueue(action);
         }
    }


    private void OnDestroy()
    {
        StopServer();
    }

     /// <summary>
     /// OnApplicationQuit and OnDestroy can both run, so StopServer must tolerate a second call.
     /// </summary>
     private void OnApplicationQuit() {
        StopServer();
    }

    private void StopServer()
    {
        Debug.Log("[PythonInterfaceServer] Tentando parar o servidor...");
        // Para o listener primeiro para que GetContext lance exceção
        if (listenerThread != null && listenerThread.IsAlive && listener != null && listener.IsListening)
        {
            // Stopping first makes the blocking GetContext throw, which lets the thread leave its
            // loop before Join.
            listener.Stop();
        }

        // Espera a thread terminar (com timeout)
        if (listenerThread != null && !listenerThread.Join(TimeSpan.FromSeconds(2))) // Espera até 2s
        {
            Debug.LogWarning("[PythonInterfaceServer] Thread do listener não terminou em 2s. Tentando Abort (pode causar problemas).");
             try {
                listenerThread.Abort(); // Força o término (menos seguro)
             } catch (PlatformNotSupportedException) {
                 // Abort pode não ser suportado (ex: WebGL)
                 Debug.LogError("Thread.Abort não é suportado nesta plataforma.");
             }
        }

        // Fecha o listener HTTP
        if (listener != null)
        {
            try
            {
                 if (listener != null) {
                    // Dispose explícito para liberar recursos mais rápido
                    ((IDisposable)listener).Dispose();
                    Debug.Log("[PythonInterfaceServer] Listener disposed.");
                 }
            }
             catch (ObjectDisposedException) {
                // Se já foi fechado/disposed, não faz nada ou loga uma info
                 Debug.Log("[PythonInterfaceServer] Listener já estava disposed.");
             }
            catch (Exception ex) {
                Debug.LogError($"[PythonInterfaceServer] Exceção ao tentar fechar/dispor o listener: {ex.Message}");
             }
             // Clearing the field makes a second StopServer call skip disposal.
             listener = null;
        }
        Debug.Log("[PythonInterfaceServer] Servidor parado.");
    }
}
