/*
 * Holds one driver's id and name as GetDriverList reads them from the engine.
 */
namespace DravoNix {
    public class DriverItem {
        public string Id { get; private set; }
        public string Name { get; private set; }

        public DriverItem(string id, string name) {
            Id = id;
            Name = name;
        }
    }
}
