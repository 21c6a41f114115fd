// Stand-in for TextMesh Pro (not TMPro itself): the text component type that PortManager's fields hold.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Component { }
}
