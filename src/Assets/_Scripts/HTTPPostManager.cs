using System.Collections;
using UnityEngine;
using UnityEngine.Networking; // Para UnityWebRequest

public class HTTPPostManager : MonoBehaviour
{
    [SerializeField]
    private string ipAddress = "192.168.1.20"; // O endereço IP do dispositivo. Configurável no Inspector da Unity.

    /// <summary>
    /// Each call starts its own coroutine, so several requests can be in flight at once with no
    /// ordering between them.
    /// </summary>
    public void SendPostRequest(string skill)
    {
        StartCoroutine(PostRequestCoroutine(skill));
    }

    private IEnumerator PostRequestCoroutine(string skill)
    {
        // Constrói a URL com a habilidade indicada
        string url = "http://" + ipAddress + ":80/skills?skill=" + skill;

        // Inicializa a solicitação POST com a URL construída
        UnityWebRequest request = new UnityWebRequest(url, "POST");

        // Envia a requisição ao dispositivo.
        yield return request.SendWebRequest();

        // Verifica se ocorreu algum erro durante a comunicação.
        if (
            request.result == UnityWebRequest.Result.ConnectionError
            || request.result == UnityWebRequest.Result.ProtocolError
        )
        {
            // Only failures are logged. A successful response is not read.
            Debug.LogError("Erro: " + request.error);
        }
    }
}
