-- The aggregating OPC UA server's database: which node of which PLC feeds which node of the
-- aggregating server; IsSensor marks the sensors that announce a real product.
CREATE TABLE IF NOT EXISTS PlcOpcUaNodes (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Endpoint VARCHAR(255) NOT NULL,
    NodeId VARCHAR(255) NOT NULL,
    AasProperty VARCHAR(255) NOT NULL,
    AggrNodeId VARCHAR(255) NOT NULL,
    IsSensor BOOLEAN NOT NULL DEFAULT FALSE
);
