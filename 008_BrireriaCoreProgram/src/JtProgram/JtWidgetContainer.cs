namespace Brireria.Core.Program.JtProgram;

public abstract class JtWidgetContainer : IJtTranslator
{
}
