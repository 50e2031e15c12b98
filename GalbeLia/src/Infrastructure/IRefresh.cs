/*
 * Internal contract with one parameterless Refresh method.
 */
namespace GalbeLia.Infrastructure {
    interface IRefresh {
        void Refresh();
    }
}
