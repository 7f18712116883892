/*
 * Names four kinds of graph line; PassThrough, being value 0, is the default.
 */
namespace MimeVik.Core.Graph;

public enum GraphLineKind { PassThrough, Incoming, Outgoing, Stub }
