namespace Brireria.Core.Program.Models.JsonModel;

public class ConstraintsRelation
{
}
