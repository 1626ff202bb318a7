using Brireria.Core.Program.Model.Data;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// Preparation of a program for the local preview.
    /// </summary>
    public static class Preview
    {
        /// <summary>
        /// Makes every page of the (copied) program playable in the preview: a page without a
        /// rule plays by times, and at least once.
        /// </summary>
        public static void PreviewCovert(PlayListData data)
        {
            foreach (var scene in data?.SceneItems ?? [])
            {
                if (scene == null)
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(scene.Rules))
                {
                    scene.Rules = "TIMES";
                }
                if (scene.RepeatCount < 1)
                {
                    scene.RepeatCount = 1;
                }
            }
        }
    }
}
