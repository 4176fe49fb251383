/// <summary>
/// Grouped by the stage where a controller stopped, from configuration through connection to driver
/// upload.
/// </summary>
public enum SerialControllerStatus
{
    MasterNotLive, //the configuration for the root animator driver that this controller is configured for is not live, so the controller cannot be assigned
    ControllerNotLive, //this controller itself has failed validation

    //controller definition
    BadExactPort, //a specific empty port was specified in configuration (eg, never connected before)
    EmptyQuery, //based on query, no ports were found
    CollidedQuery, //based on query, ports were found, but they're already claimed by another controller
    MultipleQueryHits,//based on query, multiple ports were found
    NoPort,  //the configuration has no specified port name (eg it's empty)

    //assigning port to controller
    CantOpenPort,//the port we expected to find was missing
    PortIsBusy,//the port is busy and can't be opened
    CollidedController,//the port we tried to open is already claimed by another controller

    //starting serial thread
    PortStillClosing, //waiting for the serial port to fully close so we can open a new one
    WaitingForNetworkConnection, //we're waiting on ther server for a connection

    //establishing connection
    WaitingForHandshake,//waiting for the PC to get a response from the board yet
    HandshakeTimedOut,//the handshake failed to respond within the number of retries and degraded communication mode is off
    BadVersion,//the response to the handshake included the wrong driver version
    NotAcceptingCommands,//the response to the handshake had the ok to transmit flag false
    Resetting,//the board has serial reset the connection and we are re-establishing connection

    //connected
    MiscError,//some other error occured within the serial connection, please check logs for error
    CommandUndelivered,//we reached the retry limit trying to send a command
    Connected,//board is listening and establishes connection with PC
    CollidedNetworkController,//the network port we tried to start transmitting on is already in use by another controller
    CollidedAPIPort, //the network port we tried to start transmitting on conflicts with the network port of the API for BotRunner

    /// <summary>
    /// Driver upload states, separate from the live connection.
    /// </summary>
    Uploading,//we're currently uploading the driver to the board
    UploadingSuccess,//the driver upload was successful
    UploadFailed,//there was an error during driver upload
}
