/*
 * Three named update channels: Production, Beta and Master.
 */
namespace GalbeLia.Constants {
    public enum UpdateType {
        Production,
        Beta,
        Master
    }
}
