namespace Brireria.Core.Program.Model.Data;

public class MediaPath
{
}
