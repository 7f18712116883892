using System.Text.Json.Serialization;

namespace MimeVik.Core.Hosting;

/// <summary>
/// How a sign-in's token is obtained: through the browser, or through an RFC 8628
/// device-authorization flow.
/// </summary>
public enum CredentialSignInMode { Browser, DeviceCode }

/// <summary>How the user chose to sign in to a provider.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<SignInMethod>))]
public enum SignInMethod { Browser, DeviceCode, Token }
