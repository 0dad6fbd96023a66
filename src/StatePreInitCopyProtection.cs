/*
 * Holds start-up until a downloaded unlock file is verified. StartDownload fetches a content file
 * and its signature from UpdateManager.UpdateBaseUrl. UpdateOrdered waits for both, checks the
 * signature with the embedded RSA key, then requires lines naming this build's key id and the
 * content file's own URL before calling b(). Any failure sets errorMessage, which ag() shows
 * together with Retry and Exit buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using e;
using E;
using f;
using UnityEngine;

public class StatePreInitCopyProtection : State
{
    /// <summary>
    /// RSA key built in the static constructor from two hexadecimal numbers; VerifySignature uses
    /// it to check the downloaded signature.
    /// </summary>
    public static RsaCipher PublicKey;

    /// <summary>
    /// Index 0 is the content file and index 1 its signature; null or empty means no download is in
    /// flight.
    /// </summary>
    private List<WWW> downloads;

    private string errorMessage;

    /// <summary>
    /// Line the unlock file must contain: game id, package template id and revision joined by
    /// underscores. It stays unset if ApplicationArguments is missing.
    /// </summary>
    private string keyId;

    /// <summary>
    /// Cached in a static field so the isDone check does not build a new delegate each frame.
    /// </summary>
    private static Func<WWW, bool> isDonePredicate;

    static StatePreInitCopyProtection()
    {
        LargeNumber modulus = new LargeNumber("6A9AEF0A37194DC92E3158279721C85D79EEC2A40378818D507C4A73E13AE98E98DA5278ACA2B699087C30F6E94481647FBB235D1068CABEC94CDD6C9AE87A5D62AEB4440EE8F805E098212E6A57623D2BC602E29A9460FD53B754C772BA3EACFA00C43CA11040FCE5FC302160FDED1C76FF02D4910CB2FF0493EE4D45CEF601", 16);
        PublicKey = new RsaCipher(new LargeNumber("25", 16), modulus, false);
    }

    public override void a()
    {
        base.a();
        StartDownload();
    }

    public override void ag()
    {
        base.ag();
        if (errorMessage != null)
        {
            GUI.enabled = false;
            GUI.TextArea(new Rect(40f, 40f, 300f, 50f), errorMessage);
            GUI.enabled = true;
            // Retry and Exit only appear once no downloads are pending, so a retry cannot start a
            // second pair while one is running.
            if (downloads == null || downloads.Count == 0)
            {
                if (GUI.Button(new Rect(200f, 160f, 140f, 90f), "Retry Unlocking"))
                {
                    StartDownload();
                }
                if (GUI.Button(new Rect(40f, 160f, 140f, 90f), "Exit"))
                {
                    Application.Quit();
                }
            }
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (downloads == null || downloads.Count == 0)
        {
            return;
        }
        foreach (WWW item in downloads)
        {
            // The first download error aborts the whole check and drops the list, which lets ag()
            // show the buttons.
            if (item.error != null)
            {
                errorMessage = item.error;
                downloads = null;
                return;
            }
        }
        IEnumerable<WWW> source = downloads;
        if (isDonePredicate == null)
        {
            isDonePredicate = (WWW download) => download.isDone;
        }
        if (source.All(isDonePredicate))
        {
            // The content bytes pass through fN.A before both the signature check and the line
            // scan, so the signature must match fN.A's result, not the raw download.
            byte[] content = fN.A(downloads[0].bytes);
            byte[] signature = downloads[1].bytes;
            if (!VerifySignature(content, signature))
            {
                errorMessage = "Unlock failed, invalid signature";
                return;
            }
            // Both the key id and the exact URL the content came from must appear as whole lines.
            // For example, a match on the key id alone gives "Unlock failed (True,False)".
            bool keyFound = false;
            bool urlFound = false;
            using (StringReader stringReader = new StringReader(Encoding.UTF8.GetString(content)))
            {
                while (true)
                {
                    string text = stringReader.ReadLine();
                    if (text == null)
                    {
                        break;
                    }
                    if (text.Equals(keyId))
                    {
                        keyFound = true;
                    }
                    if (text.Equals(downloads[0].url))
                    {
                        urlFound = true;
                    }
                }
            }
            // The list is cleared before the result is known, so a mismatch leaves the Retry and
            // Exit buttons available.
            downloads = null;
            if (keyFound && urlFound)
            {
                b();
                return;
            }
            errorMessage = $"Unlock failed ({keyFound},{urlFound})";
        }
    }

    /// <summary>
    /// Hashes data with SHA-1 and writes PublicKey.Dump's output for the signature into a buffer of
    /// MaxDataLength bytes. It then compares the 20 hash bytes with the buffer's leading bytes; any
    /// later buffer bytes are ignored.
    /// </summary>
    private bool VerifySignature(byte[] data, byte[] signature)
    {
        System.Security.Cryptography.SHA1 hashAlgorithm = System.Security.Cryptography.SHA1.Create();
        byte[] rsa = hashAlgorithm.ComputeHash(data);
        byte[] pubKey = new byte[PublicKey.MaxDataLength()];
        PublicKey.Dump(signature, 0, pubKey, 0);
        return !rsa.Where((byte value, int i) => value != pubKey[i]).Any();
    }

    /// <summary>
    /// File name is the revision plus "_cp", with colons turned into hyphens: revision "1:2" gives
    /// "1-2_cp.bin" and "1-2_cp.signature.bin". Without ApplicationArguments the name part is
    /// empty.
    /// </summary>
    private void StartDownload()
    {
        string text = string.Empty;
        ApplicationArguments applicationArguments = State.ar<ApplicationArguments>();
        if (applicationArguments != null)
        {
            text = applicationArguments.BuildInfo.SvnRevision + "_cp";
            text = text.Replace(':', '-');
            keyId = applicationArguments.GameId + "_" + applicationArguments.PackageTemplateId + "_" + applicationArguments.BuildInfo.SvnRevision;
        }
        eO.G("key id = " + keyId);
        eO.G("looking for " + text + ".bin copy protection file");
        eO.G("update base url = " + UpdateManager.UpdateBaseUrl);
        // Order matters, because UpdateOrdered reads index 0 as content and index 1 as signature;
        // assigning a new list replaces any earlier pair.
        downloads = new List<WWW>
        {
            new WWW(UpdateManager.UpdateBaseUrl + "/" + text + ".bin"),
            new WWW(UpdateManager.UpdateBaseUrl + "/" + text + ".signature.bin")
        };
    }
}
