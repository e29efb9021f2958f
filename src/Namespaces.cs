// GameManager.cs imports BrakesUnlocks and StoreManager.cs imports Test; nothing in src lives in
// either, so each is declared here, empty, for those imports to resolve.
namespace BrakesUnlocks { }
namespace Test { }
