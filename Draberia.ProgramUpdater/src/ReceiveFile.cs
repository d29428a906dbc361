/*
 * Downloads a remote file over TFTP into a local file, building on TFTPClient's Receive. Start
 * creates the local file, hooks the base class's block, completion and error events, and then
 * begins the transfer. Each new data block is appended to the open stream. On completion the
 * stream is closed and Complete is raised. On an error that will not be retried, the stream is
 * closed, the partial file is deleted and Error is raised.
 */
namespace Draberia.ProgramUpdater
{
  using System;
  using System.IO;
  using TFTPClient;

  public class ReceiveFileCompleteEventArgs : EventArgs
  {
    private string fileName;

    public ReceiveFileCompleteEventArgs(string fileName)
    {
      this.fileName = fileName;
    }

    public string FileName
    {
      get
      {
        return fileName;
      }
    }
  }

  public class ReceiveFileErrorEventArgs : EventArgs
  {
    private string fileName;
    private string message;

    public ReceiveFileErrorEventArgs(string fileName, string message)
    {
      this.fileName = fileName;
      this.message = message;
    }

    public string FileName
    {
      get
      {
        return fileName;
      }
    }

    public string Message
    {
      get
      {
        return message;
      }
    }
  }

  /// <summary>
  /// Context can only be set through the constructor. Tag and AltPort can be set freely.
  /// </summary>
  internal class ReceiveFile : Receive
  {
    private FileStream fileStream;
    private object context;
    private string fileName;
    private int lastBlockNumber;
    private int altPort;
    private object tag;

    public event EventHandler<ReceiveFileCompleteEventArgs> Complete;
    public event EventHandler<ReceiveFileErrorEventArgs> Error;

    public string FileName
    {
      get
      {
        return fileName;
      }
    }

    public object Context
    {
      get
      {
        return context;
      }
    }

    public int AltPort
    {
      get { return altPort; }
      set { altPort = value; }
    }

    public object Tag
    {
      get { return tag; }
      set { tag = value; }
    }

    public ReceiveFile()
    {
    }

    public ReceiveFile(object context)
    {
      this.context = context;
    }

    /// <summary>
    /// File.Create truncates any existing file of that name. lastBlockNumber is reset to 0 so the
    /// first numbered block is accepted. The result of the base Start is passed straight back to
    /// the caller.
    /// </summary>
    public Result Start(string localFileName, string remoteFileName)
    {
      fileName = localFileName;

      lastBlockNumber = 0;

      fileStream = File.Create(localFileName);

      base.Complete += new EventHandler<System.EventArgs>(OnComplete);
      base.Error += new EventHandler<TFTPClient.ErrorEventArgs>(OnError);
      base.WriteBlock += new EventHandler<DataBlockEventArgs>(OnWriteBlock);

      return base.Start(remoteFileName);
    }

    private void OnWriteBlock(object sender, DataBlockEventArgs e)
    {
      // A block whose number matches the last one written is skipped, so a repeated block is not
      // appended twice. Empty blocks only update the last block number.
      if (e.BlockNumber != lastBlockNumber)
      {
        if (fileStream != null && e.GetData().Length > 0)
        {
          fileStream.Write(e.GetData(), 0, e.GetData().Length);
        }
        lastBlockNumber = e.BlockNumber;
      }
    }

    private void OnError(object sender, TFTPClient.ErrorEventArgs e)
    {
      bool retry = false;

      if (e.Result == Result.ConnectFailed)
      {
        // The count is decremented before the test, so a RetryCount of 3 gives two retries before
        // failing. Errors other than ConnectFailed never retry.
        if (--base.RetryCount > 0)
        {
          retry = true;
        }
      }

      if (!retry)
      {
        // The stream is closed before File.Delete so the file is no longer held open. The local
        // file is removed before subscribers hear of the error.
        CloseFile();

        File.Delete(fileName);

        if (Error != null)
        {
          Error(this, new ReceiveFileErrorEventArgs(fileName, e.Message));
        }
      }
      else
      {
        // Reconnects while keeping the already-open stream and lastBlockNumber.
        base.TryConnect();
      }
    }
    private void OnComplete(object sender, System.EventArgs e)
    {
      CloseFile();

      if (Complete != null)
      {
        Complete(this, new ReceiveFileCompleteEventArgs(fileName));
      }
    }
    /// <summary>
    /// Nulling the field makes a second call do nothing. This covers both the completion and error
    /// paths reaching it.
    /// </summary>
    private void CloseFile()
    {
      if (fileStream != null)
      {
        fileStream.Close();
        fileStream = null;
      }
    }

  }

  public class SendFileErrorEventArgs : EventArgs
  {
    public string Message;

    public SendFileErrorEventArgs(string message)
    {
      this.Message = message;
    }
  }
}
