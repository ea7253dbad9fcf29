/*
 * Extension method that builds an authorization certificate from a platform ticket and identity,
 * stamped with the controller's backend name. Each argument is checked for null first; empty
 * strings pass the checks.
 */
using System;
using JetBrains.Annotations;

namespace CombatHelicopters.Enhanced.Platform
{
    public static class PlatformControllerHelper
    {
        public static EnhancedAuthorizationCertificate CreateNewCertificate(
            [NotNull] this IPlatformController controller, [NotNull] string ticket, [NotNull] string identity)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (ticket == null)
            {
                throw new ArgumentNullException(nameof(ticket));
            }

            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            return new EnhancedAuthorizationCertificate(ticket, identity, controller.BackendName);
        }
    }
}
