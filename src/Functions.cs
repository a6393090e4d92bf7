using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BlitzTool;
using UnityEngine;

public static class Functions
{
    public static string TrimToLowerInvariant(this string text)
    {
        return text?.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// True for null, blank and "none", the value a list shows for no choice.
    /// </summary>
    public static bool IsNoneOrEmpty(string text)
    {
        return string.IsNullOrWhiteSpace(text) || TrimToLowerInvariant(text) == "none";
    }

    public static T ToEnum<T>(string text)
    {
        return (T)Enum.Parse(typeof(T), text, true);
    }

    /// <summary>
    /// Turns the Windows separators the code builds paths with into this system's.
    /// </summary>
    public static string FixPath(string path)
    {
        path = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        string doubled = new string(Path.DirectorySeparatorChar, 2);
        while (path.Contains(doubled))
        {
            path = path.Replace(doubled, Path.DirectorySeparatorChar.ToString());
        }
        return path;
    }

    public static bool ParseToDouble(string text, out double value)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Waits one frame, then runs the action.
    /// </summary>
    public static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }

    public static void FixLayout()
    {
        foreach (AutofixLayout layout in UnityEngine.Object.FindObjectsOfType<AutofixLayout>())
        {
            layout.RefreshUI();
        }
    }

    public static void SafeDelete(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Runs a tool from the streaming assets in the given folder; a tool that can't start or exits
    /// non-zero is a SimpleException carrying its output.
    /// </summary>
    public static void ConvertFile(string exe, string args, string workingDir)
    {
        string path = FixPath(Path.Combine(Application.streamingAssetsPath, exe));
        var info = new ProcessStartInfo(path, args)
        {
            WorkingDirectory = workingDir,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        string output;
        int exitCode;
        try
        {
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                output += error.Result;
                exitCode = process.ExitCode;
            }
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            throw new SimpleException($"Could not run {exe}: {e.Message}");
        }
        if (exitCode != 0)
        {
            throw new SimpleException($"{exe} failed ({exitCode}): {output}");
        }
    }

    /// <summary>
    /// Runs a tool in the temporary folder and returns the bytes of the &lt;id&gt;.pcm it writes there.
    /// </summary>
    public static List<byte> ConvertFileToBytes(string exe, string args, string id)
    {
        string output = Path.Combine(Application.temporaryCachePath, id + ".pcm");
        SafeDelete(output);
        ConvertFile(exe, args, Application.temporaryCachePath);
        return File.ReadAllBytes(output).ToList();
    }

    /// <summary>
    /// A struct's BlitzType fields in declaration order, each big-endian in its SizeOf bytes, padded
    /// with zeroes to size.
    /// </summary>
    public static IEnumerable<byte> GetBytes(this object data, int size)
    {
        byte[] bytes = new byte[size];
        int offset = 0;
        foreach (FieldInfo field in data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken))
        {
            if (field.GetValue(data) is BlitzType value)
            {
                value.ToByteArray(bytes, offset);
                offset += (int)field.FieldType.GetField("SizeOf").GetValue(null);
            }
        }
        return bytes;
    }
}
