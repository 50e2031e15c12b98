/*
 * Contract for main-window views: an Initialize step and a Closed event.
 */
using BrisaNia_InfrastructureWPF.Controls.Infrastructure;
using System;

namespace GalbeLia.Infrastructure {
    public interface IMainWindowControlViewModel {
        void Initialize();

        event EventHandler Closed;
    }
}
