/*
 * Draws a text label in an IMGUI box at the screen position of its transform during OnGUI. The
 * label appears only when a main camera exists and the object lies within showDistance of it and
 * in front of it. Draw builds the box style from the current skin, centres the label horizontally
 * on the projected point and gives it a newly made solid-colour background texture.
 */
using UnityEngine;

public class DG_WorldGUIText : MonoBehaviour
{
    public bool onlyInEditor = false;
    public string text = "";
    [SerializeField] private float showDistance = 30;
    [SerializeField] private int fontSize = 20;
    [SerializeField] private Color textColor = Color.black;
    [SerializeField] private Color backgroundColor = Color.white;
    [SerializeField] private Vector3 worldOffset = Vector3.zero;
    [SerializeField] private Vector2 screenOffset = Vector2.zero;
    private Texture2D backgroundTexture;

    private void OnGUI()
    {
        Draw();
    }

    public void Draw()
    {
        // When onlyInEditor is true, this method draws only in the editor.
        if (onlyInEditor && !Application.isEditor) return;
        if (!Camera.main) return;
        // Compares squared lengths to avoid a square root; with showDistance 30, anything 30 or
        // more units away (squared 900 or more) is hidden.
        if ((Camera.main.transform.position - transform.position).sqrMagnitude >= showDistance * showDistance) return;
        // An angle of 90 degrees or more from the camera's forward means the object is beside or
        // behind the camera.
        if (Vector3.Angle(transform.position - Camera.main.transform.position, Camera.main.transform.forward) >= 90) return;

        var point = Telranex.GUIUtils.WorldToGUIPoint(transform.position + worldOffset) + screenOffset;
        var content = new GUIContent(text);
        var style = new GUIStyle(GUI.skin.box);
        style.fontSize = fontSize;
        style.alignment = TextAnchor.MiddleCenter;
        var size = style.CalcSize(content);
        // Shifts left by half the width so the box centres horizontally on the point, while its
        // top edge stays at the point.
        point.x -= size.x / 2;
        var rect = new Rect(point, size);

        // A new 2x2 texture is created on every draw call, and the previous one is destroyed.
        Destroy(backgroundTexture);
        backgroundTexture = MakeTex(2, 2, backgroundColor);
        style.normal.background = backgroundTexture;
        style.normal.textColor = textColor;

        GUI.Box(rect, content, style);
    }

    private Texture2D MakeTex(int width, int height, Color col)
    {
        var pix = new Color[width * height];
        for (int i = 0; i < pix.Length; ++i)
        {
            pix[i] = col;
        }
        var result = new Texture2D(width, height);
        result.SetPixels(pix);
        result.Apply();
        return result;
    }
}
