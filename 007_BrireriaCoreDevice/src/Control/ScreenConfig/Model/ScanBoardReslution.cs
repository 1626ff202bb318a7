/*
 * Deserialization shapes for a resolution check reply: a status, a message, and a Side holding
 * width and height lists.
 */
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.ScreenConfig.Model;

public class ResolutionInfo
{
    public int status { get; set; }
    public Side side { get; set; }
    public string message { get; set; }
}

public class Side
{
    public List<int> width { get; set; }
    public List<int> height { get; set; }
}
