/*
 * Prints sendMsg's answer for user, password, URL, method and optional parameter arguments.
 */
#:project src/RestUtils.csproj
using com.galvorio.myhttpclient;
Console.WriteLine(new RestUtils(args[0], args[1]).sendMsg(args[2], args[3], args.Length > 4 ? args[4] : null) ?? "null");
