/*
 * Runs a firmware upload to an Arduino board and reports its progress back on Unity's main thread.
 * Upload builds the uploader from the chosen port and board model, then starts the blocking
 * UploadSketch call through CielaSpike's StartCoroutineAsync. The uploader reports through
 * UploadLogger and ProgressReporter, which only enqueue into concurrent queues; Update drains
 * those queues every frame and forwards them to the log and to the caller's callbacks. An upload
 * ends when a complete or failed state arrives, or when five seconds pass with no message, state
 * or progress. Complete then cancels the task and clears all per-upload state.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using ArduinoUploader;
using ArduinoUploader.Hardware;
using CielaSpike;
using UnityEngine;

public class HardwareArduinoLoader : MonoBehaviour
{
    ArduinoSketchUploader uploader;
    Task uploadingTask;
    UploadLogger logger;
    ProgressReporter progress;

    Action<State> onStateChange;
    Action<double> onProgressUpdate;

    /// <summary>
    /// Seconds without any message, state or progress before Update declares the upload failed.
    /// </summary>
    float timeOutTime = 5.0f;
    /// <summary>
    /// Reset by Upload and by every item Update drains; the timeout is measured from this.
    /// </summary>
    float lastUpdateTime;

    /// <summary>
    /// Set by Upload and cleared by Complete; the timeout check in Update runs only while this is
    /// true.
    /// </summary>
    bool uploadingInProgress = false;

    public void Upload(string port, ArduinoModel arduinoModel, Action<State> onStateChange, Action<double> onProgressUpdate)
    {
        logger = new UploadLogger();

        progress = new ProgressReporter();

        this.onStateChange = onStateChange;
        this.onProgressUpdate = onProgressUpdate;

        lastUpdateTime = Time.realtimeSinceStartup;

        string ardFile = string.Empty;
        // Uno R3 and its clones share one hex file and the Mega 2560 has its own; any other model
        // leaves the file name empty.
        if (arduinoModel == ArduinoModel.UnoR3 || arduinoModel == ArduinoModel.UnoClone)
        {
            ardFile = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverUno.ino.hex");

        }
        else if(arduinoModel == ArduinoModel.Mega2560)
        {
            ardFile = Path.Combine(Application.streamingAssetsPath, "BottangoArduinoDriverMega.ino.hex");
        }

        var options = new ArduinoSketchUploaderOptions
        {
            FileName = ardFile,
            PortName = port,
            ArduinoModel = arduinoModel
        };

        uploader = new ArduinoSketchUploader(options, logger, progress);

        uploadingInProgress = true;

        // The handle is stored so Complete can cancel it.
        this.StartCoroutineAsync(UploadSketch(), out uploadingTask);
    }

    IEnumerator UploadSketch()
    {
        // Blocks until the upload finishes; results reach Update only through the logger and
        // progress queues.
        uploader.UploadSketch();

        yield return null;
    }

    void Update()
    {
        // Logger and progress are null before the first upload and after Complete, so these blocks
        // are skipped then.
        if (logger != null)
        {
            while (logger.messages.TryDequeue(out string message))
            {
                LogManager.Instance.Log(message);
                lastUpdateTime = Time.realtimeSinceStartup;
            }

            while (logger.stateChanges.TryDequeue(out State state))
            {
                if (onStateChange != null)
                    onStateChange(state);

                if (state == State.UploadComplete || state == State.UploadFailed)
                {
                    // Complete nulls the logger, and the loop condition would read it again, so
                    // Update returns at once.
                    Complete();
                    return;
                }

                lastUpdateTime = Time.realtimeSinceStartup;
            }

        }

        if (progress != null)
        {
            while (progress.progressChanges.TryDequeue(out double val))
            {
                if (onProgressUpdate != null)
                    onProgressUpdate(val);

                lastUpdateTime = Time.realtimeSinceStartup;
            }
        }

        // Example: if progress last arrived at 10.0 seconds, this fires on the first frame at or
        // after 15.0 and sends UploadFailed.
        if (uploadingInProgress && Time.realtimeSinceStartup - lastUpdateTime >= timeOutTime)
        {
            LogManager.Instance.Log("ERR: Timed out attempting to upload driver to hardware. Did you select the right board type?");
            if (onStateChange != null)
                onStateChange(State.UploadFailed);
            Complete();
        }
    }

    void Complete()
    {
        uploadingTask.Cancel();

        uploadingTask = null;
        logger = null;
        uploader = null;
        progress = null;

        uploadingInProgress = false;
    }

    class UploadLogger : IArduinoUploaderLogger
    {
        public ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
        public ConcurrentQueue<State> stateChanges = new ConcurrentQueue<State>();

        public void Debug(string message)
        {
        }

        /// <summary>
        /// Appends the exception's text to the message and also queues a failed state, so any
        /// uploader error ends the upload.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            messages.Enqueue("ERR: " + message + exception);
            SetState(State.UploadFailed);
        }

        public void Info(string message)
        {
        }

        public void SetState(State state)
        {
            stateChanges.Enqueue(state);
        }

        public void Trace(string message)
        {
        }

        public void Warn(string message)
        {
            messages.Enqueue("WARN: " + message);
        }
    }

    class ProgressReporter : IProgress<double>
    {
        public ConcurrentQueue<double> progressChanges = new ConcurrentQueue<double>();

        public void Report(double value)
        {
            progressChanges.Enqueue(value);
        }
    }

}
