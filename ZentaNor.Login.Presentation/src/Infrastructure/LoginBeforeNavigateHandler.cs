/*
 * Handler shape for the control's wrapped before-navigate arguments; marked serializable.
 */
using System;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    [Serializable]
    public delegate void LoginBeforeNavigateHandler(object sender, BeforeNavigateEventArgsWrapper e);
}
