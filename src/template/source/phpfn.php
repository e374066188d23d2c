<?php
// Rows of a SQL query, as arrays by column name
function ew_ExecuteRows($sql) {
	global $conn;
	return $conn->query($sql)->fetchAll(PDO::FETCH_ASSOC);
}
?>
