/*
 * Returns the text stored under a given name.
 */
namespace com.drarezo.operator112.gamelogic.scenarios.Scenarios {
    public interface IFilesProvider {
        string GetText(string name);
    }
}
