/*
 * Holds an engine's id, name and library string, set once in the constructor and read-only to
 * other classes.
 */
namespace DravoNix {
    public class EngineItem {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Library { get; private set; }

        public EngineItem(string id, string name, string library) {
            Id = id;
            Name = name;
            Library = library;
        }
    }
}
