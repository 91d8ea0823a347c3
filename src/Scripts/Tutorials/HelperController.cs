/// <summary>The on-screen hints: Hide takes away every finger being shown.</summary>
public static class HelperController
{
    public static void Hide()
    {
        OBTAVEL_Tutorials.FingerTutorial.HideAll();
    }
}
