// Stand-in for the 3D engine's UI module (not a rebuild): images and texts that hold what the game shows.
namespace UnityEngine.UI
{
    public class CanvasRenderer
    {
        public float alpha = 1;

        public void SetAlpha(float value) { alpha = value; }
    }

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public CanvasRenderer canvasRenderer = new CanvasRenderer();

        /// <summary>Sets the alpha at once: nothing is drawn, so there is nothing to fade.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}
