using System.Runtime.InteropServices;

// SingleAppInstanceScope.Create names its machine-wide mutex after this GUID.
[assembly: Guid("6f1d2a4e-3c8b-4e57-9a0d-2b7c5e9f4a13")]
