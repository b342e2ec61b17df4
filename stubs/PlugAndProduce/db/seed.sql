-- Seed rows of the stand-in database: the sensor and the speed of the PLC of Line1.Conveyor1.
DELETE FROM PlcOpcUaNodes;
INSERT INTO PlcOpcUaNodes (Endpoint, NodeId, AasProperty, AggrNodeId, IsSensor) VALUES
    ('opc.tcp://plc1:4840', 'ns=2;s=Conveyor1.Sensor', 'Sensor', 'Line1.Conveyor1.Sensor.Value', TRUE),
    ('opc.tcp://plc1:4840', 'ns=2;s=Conveyor1.Speed', 'Speed', 'Line1.Conveyor1.Speed.Value', FALSE);
