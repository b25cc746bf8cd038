namespace Mitero
{
    using System.Collections.Immutable;
    using System.Reflection;

    /// <summary>
    /// Assembly binding redirect.
    /// </summary>
    public static class AssemblyBindingRedirects
    {
        /// <summary>
        /// The binding redirects.
        /// </summary>
        private static readonly ImmutableDictionary<string, string> bindingRedirects = new System.Collections.Generic.Dictionary<string, string>
        {
            { "System.Buffers", "System.Buffers, Version=4.0.3.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51" },
            { "Newtonsoft.Json", "Newtonsoft.Json, Version=13.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed" },
            { "System.Runtime.CompilerServices.Unsafe", "System.Runtime.CompilerServices.Unsafe, Version=6.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" },
            { "System.Collections.Immutable", "System.Collections.Immutable, Version=7.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" },
            { "System.Memory", "System.Memory, Version=4.0.1.2, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51" },
            { "LaunchDarkly.Logging", "LaunchDarkly.Logging, Version=2.0.0.0, Culture=neutral, PublicKeyToken=d9182e4b0afd33e7" },
        }.ToImmutableDictionary();

        /// <summary>
        /// Applied to an assembly for it to resolve at runtime.
        /// </summary>
        /// <param name="sender">The object where the handler is attached.</param>
        /// <param name="args">The data for this event.</param>
        /// <returns>The assembly that resolved the type, assembly, or resource; or <c>null</c> if the assembly cannot be resolved.</returns>
        public static Assembly ResolveAssembly(object sender, System.ResolveEventArgs args)
        {
            // Only the simple name is used as the key, so any requested version or public key
            // token of a listed assembly resolves to the single version in the table.
            var assemblyName = new AssemblyName(args.Name);
            string version;
            // Names not in the table fall through and return null, which lets the runtime keep
            // looking and fail as usual if nothing else resolves it.
            if (bindingRedirects.TryGetValue(assemblyName.Name!, out version)
                && !string.Equals(new AssemblyName(version).FullName, assemblyName.FullName, System.StringComparison.OrdinalIgnoreCase))
            {
                // Loading by full display name pins the exact version and public key token written
                // in the table, whatever version the caller asked for.
                return Assembly.Load(version);
            }

            return null!;
        }
    }
}
