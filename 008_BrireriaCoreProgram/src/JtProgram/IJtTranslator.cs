/*
 * Translates data into a traffic model, then emits it as protocol text.
 */
namespace Brireria.Core.Program.JtProgram;

public interface IJtTranslator
{
    string ToTrafficProtocol();

    JtTranslatorCode ToTrafficModel<T>(T translateData);
}
