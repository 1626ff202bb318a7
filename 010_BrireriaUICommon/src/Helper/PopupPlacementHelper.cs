/*
 * Builds CustomPopupPlacementCallback delegates for a Popup that uses custom placement. Each
 * delegate returns one placement with a vertical primary axis, and its point is measured from the
 * placement target's top-left corner. The gap and offset arguments are captured when the callback
 * is created and stay fixed afterwards. GetDpiScale reads the device transform of a visual's
 * presentation source, so CreatePositionAboveCallback can scale its horizontal offset before
 * capturing it.
 */
namespace Brireria.UI.Common.Helper
{
    public static class PopupPlacementHelper
    {
        public static double GetDpiScale(System.Windows.Media.Visual? visual)
        {
            // Falls back to 1 when the visual has no presentation source yet, for example before
            // it is shown, so no scaling is applied.
            var dpiScale = System.Windows.PresentationSource.FromVisual(visual)?.CompositionTarget?.TransformToDevice.M11;
            return dpiScale ?? 1d;
        }

        public static System.Windows.Controls.Primitives.CustomPopupPlacementCallback CreateRightAlignBelowCallback(double rightGap = 0d, double verticalOffset = 8d)
        {
            return (popupSize, targetSize, offset) =>
            {
                // Example: for a popup 200 wide and a target 80 wide with rightGap 0, x = -200 +
                // 80 = -120, which lines up the popup's right edge with the target's right edge.
                // Then y = target height + 8 places the popup 8 below the target.
                return [
                    new System.Windows.Controls.Primitives.CustomPopupPlacement(
                        new System.Windows.Point(-popupSize.Width + targetSize.Width + rightGap, targetSize.Height + verticalOffset),
                        System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical)
                ];
            };
        }

        public static System.Windows.Controls.Primitives.CustomPopupPlacementCallback CreateRightAlignAboveCallback(double rightGap = 0d, double verticalOffset = 8d)
        {
            // x is the same as in CreateRightAlignBelowCallback. y is -popupHeight -
            // verticalOffset, so the default 8 puts the popup's bottom 8 above the target's
            // top.
            return (popupSize, targetSize, offset) =>
            {
                return [
                    new System.Windows.Controls.Primitives.CustomPopupPlacement(
                        new System.Windows.Point(-popupSize.Width + targetSize.Width + rightGap, -popupSize.Height - verticalOffset),
                        System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical)
                ];
            };
        }

        public static System.Windows.Controls.Primitives.CustomPopupPlacementCallback CreatePositionAboveCallback(double horizontalOffset, double verticalOffset = 0d, System.Windows.Media.Visual? dpiVisual = null)
        {
            // Scaling is done once here, outside the lambda, so it reflects the DPI at creation
            // time. For example, an offset of 10 at scale 1.5 becomes 15. Without dpiVisual the
            // value is used unchanged.
            if (dpiVisual != null)
            {
                horizontalOffset *= GetDpiScale(dpiVisual);
            }

            return (popupSize, targetSize, offset) =>
            {
                // x is measured from the target's left edge and is not right-aligned. y places the
                // popup's bottom edge verticalOffset above the target's top edge.
                return [
                    new System.Windows.Controls.Primitives.CustomPopupPlacement(
                        new System.Windows.Point(horizontalOffset, -popupSize.Height - verticalOffset),
                        System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical)
                ];
            };
        }
    }
}
