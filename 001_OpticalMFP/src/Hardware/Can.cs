/*
 * Exposes a CAN bus interface from CanComm.dll as static methods. Init obtains a board handle and
 * initialises its interface. AddNode registers a node, confirms it with a search, records it in
 * the node table and sets it operational. The SDO and PDO methods narrow their int arguments to
 * the native types and return the native result code, or -1 when no board handle is held. DeInit
 * deletes every recorded node, releases the board and clears the handle, so all state lives in the
 * two static fields.
 */
namespace OpticalMFP.Hardware
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Can
    /// </summary>
    public static class Can
    {
        /*---------- Import of CANcomm.dll ---------------------------------------------------------*/
        [DllImport( "CanComm.dll" )]
        static extern short QD_InitBoard( out ushort boardHandle, ushort boardType, ushort baseAddress, byte irqNumber, byte oDownload );
        [DllImport( "CanComm.dll" )]
        static extern short QD_InitInterface( ushort boardHandle, byte baudTable, byte baudRate );
        [DllImport( "CanComm.dll" )]
        static extern void QD_ReleaseBoard( ushort boardHandle );
        [DllImport( "CanComm.dll" )]
        static extern short QD_AddNode( ushort boardHandle, byte node, ushort profil, ushort devType, ushort guardTime, ushort lifeTime );
        [DllImport( "CanComm.dll" )]
        static extern short QD_SearchNode( ushort boardHandle, byte node );
        [DllImport( "CanComm.dll" )]
        static extern short QD_DeleteNode(ushort boardHandle, byte node );
        [DllImport( "CanComm.dll" )]
        static extern short QD_SetOperational( ushort boardHandle, byte node );
        [DllImport( "CanComm.dll" )]
        static extern short QD_CreatePDO( ushort boardHandle, byte node, byte pdoNumber, short pdoType, 
            short mode, short length, short prio, short copId, short inhibitTime );
        [DllImport( "CanComm.dll" )]
        static extern short QD_ReadSDO( ushort boardHandle, byte node, byte sdoNo, short index, short subIndex, 
            out short length, byte[] data, byte[] configData );
        [DllImport( "CanComm.dll" )]
        static extern short QD_WriteSDO( ushort boardHandle, byte node, byte sdoNo, short index, short subIndex, 
            short length, byte[] data, byte[] configData );
        [DllImport( "CanComm.dll" )]
        static extern short QD_ReadPDO( ushort boardHandle, out byte node, out byte pdo, out byte rxlen, byte[] rxdata );
        [DllImport( "CanComm.dll" )]
        static extern short QD_ReadPDOEx( ushort boardHandle, out byte node, out byte pdo, out byte rxlen, byte[] rxdata, 
            out double timeStamp );

		/// <summary>
		/// 0 means no board is open; every public method except Init returns -1 or does nothing
		/// while it is 0.
		/// </summary>
		private static ushort _boardHandle;
		/// <summary>
		/// Indexed by node number and holding that number once the node is added, otherwise 0. With
		/// 100 entries, nodes must be 0..99, and node 0 can never be marked as present because its
		/// stored value is 0.
		/// </summary>
		private static byte[] _node;


        /// <summary>
        /// Allocates the node table.
        /// </summary>
	    static Can()
	    {
            _node = new byte[100];
	    }

	    /// <summary>
        /// Initialises the can.
        /// </summary>
        /// <returns></returns>
        public static int Init()
        {
            // A second Init releases the previous board first. The result of QD_InitBoard is not
            // checked; the interface result is what is returned.
            if( _boardHandle > 0 )  QD_ReleaseBoard( _boardHandle );
            QD_InitBoard( out _boardHandle, 0, 0, 0, 1 ); 
            return( QD_InitInterface( _boardHandle, 0, 0 ) );
        }

        /// <summary>
        /// De-initialises the interface and releases it.
        /// </summary>
        public static void DeInit()
        {
            if( _boardHandle == 0 ) return;
            // Every entry is cleared, and only non-zero ones are deleted from the board.
            for( int i = 0; i < _node.Length; i++ )
            {
                if( _node[i] > 0 ) QD_DeleteNode( _boardHandle, _node[i] );
                _node[i] = 0;
            }
            QD_ReleaseBoard( _boardHandle );
            _boardHandle = 0;
        }

        /// <summary>
        /// Adds a node to the can bus.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int AddNode( int node ) 
        { 
            if( _boardHandle == 0 ) return( -1 );
            // The node is recorded and made operational only after both the add and the search
            // returned 0; the operational call's result is ignored and 0 is returned. The node
            // number is cast to a byte for the driver but also indexes _node directly, so it must
            // be below 100.
            int result = QD_AddNode( _boardHandle, (byte) node, 401, 0, 500, 3 );
            if( result != 0 ) return( result );
            result = QD_SearchNode( _boardHandle, (byte) node );
            if( result != 0 ) return( result );
            _node[node ] = (byte) node;
            QD_SetOperational( _boardHandle, (byte) node );
            return( result );
        }

        /// <summary>
        /// Sets a node operational.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int SetOperational( int node )
        {
            // Fails with -1 unless the node was recorded by AddNode; otherwise returns 0 whatever
            // the driver reports.
            if(( _boardHandle == 0 ) || ( _node[ node ] == 0 )) return( -1 );
            QD_SetOperational( _boardHandle, (byte) node );
            return( 0 );
        }

        /// <summary>
        /// Creates a PDO.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pdoNumber"></param>
        /// <param name="pdoType"></param>
        /// <param name="mode"></param>
        /// <param name="length"></param>
        /// <param name="priority"></param>
        /// <param name="copId"></param>
        /// <param name="inhibitTime"></param>
        /// <returns></returns>
        public static int CreatePDO( int node, int pdoNumber, int pdoType, int mode, int length, int priority, int copId, int inhibitTime )
        {
            if( _boardHandle == 0 ) return( -1 );
            // Narrowing casts keep only the low bits, so arguments must fit in a byte or a short
            // to reach the driver unchanged.
            return( QD_CreatePDO( _boardHandle, (byte) node, (byte) pdoNumber, (short) pdoType, 
                (short) mode, (short) length, (short) priority, (short) copId, (short) inhibitTime ) );
        }

        /// <summary>
        /// Reads an SDO.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ReadSDO( int node, int index, int subIndex, out int length, byte[] data )
        {
            short tempLength;
            // length is set before the handle check, so it is 0 when -1 is returned. SDO number 1
            // is always used, and a fresh 256-byte configuration buffer is passed and then
            // discarded.
            length = 0;
            if( _boardHandle == 0 ) return( -1 );
            byte[] configData = new byte[256];
            short result = QD_ReadSDO( _boardHandle, (byte) node, 1, (short) index, (short) subIndex, out tempLength, data, 
                configData );
            length = tempLength;
            return( result );
        }

        /// <summary>
        /// Writes an SDO.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index"></param>
        /// <param name="subIndex"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int WriteSDO( int node, int index, int subIndex, int length, byte[] data )
        {
            if( _boardHandle == 0 ) return( -1 );
            // Uses the same fixed SDO number and throwaway configuration buffer as ReadSDO.
            byte[] configData = new byte[256];
            return( QD_WriteSDO( _boardHandle, (byte) node, 1, (short) index, (short) subIndex, (short) length, 
                data, configData ) );
        }

        /// <summary>
        /// Read PDO.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pdo"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int ReadPDO( out int node, out int pdo, out int length, byte[] data )
        {
            // Outputs are zeroed first, so a -1 result from a missing board leaves them at 0; the
            // driver's byte outputs are then widened to int.
            node = pdo = length = 0;
            if( _boardHandle == 0 ) return( -1 );
            byte tempNode, tempPdo, tempLength;
            short result = QD_ReadPDO( _boardHandle, out tempNode, out tempPdo, out tempLength, data );
            node = tempNode;
            pdo = tempPdo;
            length = tempLength;
            return( result );
        }

        /// <summary>
        /// Reads a PDO.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pdo"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static int ReadPDOEx( out int node, out int pdo, out int length, byte[] data, out double timeStamp )
        {
            // Works like ReadPDO, and the time stamp is also 0 when no board is held.
            node = pdo = length = 0;
            timeStamp = 0.0;
            if( _boardHandle == 0 ) return( -1 );
            byte tempNode, tempPdo, tempLength;
            short result = QD_ReadPDOEx( _boardHandle, out tempNode, out tempPdo, out tempLength, data, 
                out timeStamp );
            node = tempNode;
            pdo = tempPdo;
            length = tempLength;
            return( result );
        }
    }
}
