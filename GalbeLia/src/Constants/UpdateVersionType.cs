/*
 * Four ways of choosing which version an update targets.
 */
namespace GalbeLia.Constants {
    public enum UpdateVersionType {
        Latest,
        TagLatest,
        Select,
        Upgrade
    }
}
